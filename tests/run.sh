#!/bin/bash
# Builds And.exe, then runs it with mono as a user does, in package folders laid out from stubs/.
# The dialog cases need a display: run under xvfb-run, as the README says.
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q || exit 1
exe=$PWD/bin/Debug/net48/And.exe
t=$(mktemp -d)
trap 'rm -rf "$t"' EXIT
export XDG_DATA_HOME=$t/data
user=$XDG_DATA_HOME/Programs/And
pass=0
fail=0

check() {
    if [ "$2" = "$3" ]; then pass=$((pass + 1)); echo "ok: $1"
    else fail=$((fail + 1)); echo "FAIL: $1: got [$2], wanted [$3]"; fi
}

# A complete package from stubs/ in folder $1, with And.exe beside it.
lay() { rm -rf "$1"; mkdir -p "$1"; cp -r stubs/. "$1"; cp "$exe" "$1"; }

# Starts $1/And.exe from another working directory; prints what the gui_launcher.py stand-in printed.
run() { (cd "$t" && timeout 30 mono "$1/And.exe" 2>/dev/null); }

started() { echo "gui_launcher.py: open wxweb.py in $1"; }

# Starts $1/And.exe, waits for a window titled And and answers it with Return until the program
# ends; prints "dialog" if the window appeared, the exit code, then what was started.
dialog() {
    (cd "$t" && timeout 60 mono "$1/And.exe" >"$t/out" 2>/dev/null) &
    local pid=$! i
    timeout 30 xdotool search --sync --name '^And$' >/dev/null && echo dialog
    for i in $(seq 20); do kill -0 $pid 2>/dev/null || break; xdotool key Return; sleep 1; done
    wait $pid
    echo "exit $?"
    cat "$t/out"
}

lay "$t/pkg"
lay "$user"
mkdir -p "$t/pkg/.venv/Scripts"
touch "$t/pkg/.venv/Scripts/pythonw.exe"
check "own folder first, bundled python first" "$(run "$t/pkg")" "$(started "$t/pkg")"

mv "$t/pkg/python/pythonw.exe" "$t/pkg/.venv/Scripts/"
rm -r "$t/pkg/python"
check "no python/: .venv python" "$(run "$t/pkg")" "$(started "$t/pkg")"

mkdir "$t/alone"
cp "$exe" "$t/alone"
check "And.exe alone: per-user install" "$(run "$t/alone")" "$(started "$user")"

lay "$t/pkg"
rm "$t/pkg/gui_launcher.py"
rm -rf "$XDG_DATA_HOME"
check "no complete package: And dialog" "$(dialog "$t/pkg")" "$(printf 'dialog\nexit 0')"

lay "$t/pkg"
lay "$user"
chmod -x "$t/pkg/python/pythonw.exe"
check "failed start: And dialog, no later folder" "$(dialog "$t/pkg")" "$(printf 'dialog\nexit 0')"

echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
