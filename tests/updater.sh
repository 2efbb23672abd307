#!/usr/bin/env bash
# End-to-end tests of the bundled updater in a fresh folder per case.
cd "$(dirname "$0")/.." || exit 1
stub=$PWD/stubs/Launcher.exe pass=0 fail=0 tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
lay() { D=$(mktemp -d -p "$tmp"); mkdir "$D/Updater"; cp bin/Debug/net48/Updater "$D/Updater/"; }
run() { out=$(MONO_IOMAP=all "$D/Updater/Updater" "$@" </dev/null 2>&1); rc=$?; }
check() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; echo "$out"; fi; }

lay; echo old > "$D/Launcher.exe"; cp "$stub" "$D/Launcher.new"
run 'run=..\Launcher.exe' 'args=--play "x y"'
check "update and launch" 'cmp -s "$stub" "$D/Launcher.exe" && [ ! -e "$D/Launcher.new" ] && grep -qx "Launcher started with: --play x y" <<<"$out"'

lay; cp "$stub" "$D/Launcher.exe"
run 'run=..\Launcher.exe' 'args=a=b'
check "no update, argument with two =" 'grep -qx "Launcher started with: " <<<"$out"'

lay; ln -s "$D/missing/Launcher.exe" "$D/Launcher.exe"; cp "$stub" "$D/Launcher.new"
run key=value
check "copy keeps failing" '[ $rc = 0 ] && cmp -s "$stub" "$D/Launcher.new"'

lay; echo old > "$D/Launcher.exe"; cp "$stub" "$D/Launcher.new"
run run=x run=y
check "repeated key" '[ $rc != 0 ] && cmp -s "$stub" "$D/Launcher.new" && [ "$(cat "$D/Launcher.exe")" = old ]'

lay; run
check "no arguments" '[ $rc = 0 ] && grep -q "This application is not to be used manually." <<<"$out"'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
