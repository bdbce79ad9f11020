#!/usr/bin/env bash
# Runs the three jobs through Mono's installutil on scratch install folders, as the README does.
cd "$(dirname "$0")/.." && dotnet build -v q -nologo >/dev/null || exit 1
B=$(mktemp -d) && cc -o "$B/stand-in" stubs/program.c || exit 1
pass=0 fail=0
trap 'pkill -9 -f "^$B/"; rm -rf "$B"' EXIT

setup() { # a fresh install folder $D holding the assembly and both stand-ins
  D=$(mktemp -d -p "$B") && cp bin/Debug/net48/MyInstaller.dll "$D"
  cp "$B/stand-in" "$D/FileLauncher.exe" && cp "$B/stand-in" "$D/FileLauncher.Service.exe"
  SOURCE="$D/log/Application/SOLRELIO FileLauncher"
}
start() { "$D/$1" & disown; sleep 0.2; }
installutil() { (cd "$D" && MONO_EVENTLOG_TYPE="local:$D/log" timeout 60 mono /usr/lib/mono/4.5/installutil.exe "$@" MyInstaller.dll) >"$D/out" 2>&1; }
running() { # live copies of a file in $D, or the process of a pid; zombies count as stopped
  ps -eo stat=,pid=,args= | awk -v p="$1" -v d="$D/" '$1 !~ /Z/ && ($2 == p || $3 == d p)' | wc -l
}
stopped() { for _ in $(seq 50); do [ "$(running "$1")" = 0 ] && return; sleep 0.1; done; return 1; }
failed() { grep -q "Can not create installer" "$D/out"; }
check() { if "${@:2}"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; cat "$D/out"; fi; }

t_install() {
  start FileLauncher.exe && start FileLauncher.Service.exe && local old=$!
  installutil && ! failed && stopped FileLauncher.exe && stopped "$old" &&
    [ -d "$SOURCE" ] && [ "$(running FileLauncher.Service.exe)" = 1 ]
}
t_reinstall() { installutil && installutil && ! failed && [ -d "$SOURCE" ]; }
t_rollback() {
  rm "$D/FileLauncher.Service.exe" && start FileLauncher.exe
  installutil && failed && grep -q OnAfterRollback "$D/out" && stopped FileLauncher.exe && [ ! -e "$SOURCE" ]
}
t_uninstall() {
  installutil && installutil /u && stopped FileLauncher.Service.exe && [ ! -e "$SOURCE" ] &&
    installutil /u && ! failed
}

for t in install reinstall rollback uninstall; do setup; check "$t" "t_$t"; done
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
