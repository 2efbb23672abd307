using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Updater
{
    class Program
    {
        private static string m_sourceFile = "..\\Launcher.new";
        private static string m_destFile = "..\\Launcher.exe";
        private static Dictionary<string, string> m_arguments;

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("This application is not to be used manually. \n\nPress any key to exit.");
                Console.ReadKey();
                return;
            }

            // Ten tries with a 500 ms sleep after each failure allow roughly five seconds for the
            // launcher to release its file.
            int numAttempts = 10;
            ParseArgs(args);

            // Both file paths are relative to this executable's folder, so ".." points at the
            // directory that holds it, not the working directory.
            string currentPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\";

            // First, try to copy the existing file.
            while (File.Exists(currentPath + m_sourceFile) && numAttempts > 0)
            {
                // Check if we have permissions to touch the files.
                bool checkResult = true;
                try
                {
                    File.Copy(currentPath + m_sourceFile, currentPath + m_destFile, true);
                }
                catch (Exception)
                {
                    checkResult = false;
                }

                // Remove the original file if we are able to.
                if (checkResult)
                {
                    try
                    {
                        // A failed delete leaves the new copy in place, so the loop copies it
                        // again until attempts run out.
                        File.Delete(currentPath + m_sourceFile);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    Thread.Sleep(500);      // Wait and try again.
                }

                numAttempts--;
            }

            // Next, check if we have a program to run, and launch it if so.
            string launcherExe;
            if (m_arguments.TryGetValue("run", out launcherExe))
            {
                Process process = new Process();
                // The "run" value is appended to this executable's folder, so it is taken as a
                // relative path.
                process.StartInfo.FileName = currentPath + launcherExe;

                // Launch with arguments, if we have any.
                string launcherArgs;
                if (m_arguments.TryGetValue("args", out launcherArgs))
                {
                    process.StartInfo.Arguments = launcherArgs;
                }

                // Start the process.
                process.Start();
            }

            // Wait 5 seconds at the end to give time for Launcher to exit.
            Thread.Sleep(5000);
        }

        private static void ParseArgs(string[] args)
        {
            m_arguments = new Dictionary<string, string>();
            foreach (string a in args)
            {
                // Split on every '=', so an argument whose value itself contains '=' yields more
                // than two tokens and is ignored; "run=Launcher.exe" gives key "run", value
                // "Launcher.exe".
                var tokens = a.Split(new[] { '=' });
                if (tokens.Length == 2)
                {
                    // Add throws on a repeated key, so passing the same name twice stops the
                    // updater before any file is touched.
                    m_arguments.Add(tokens[0], tokens[1]);
                }
            }
        }
    }
}
