#!/bin/bash
# Builds the solution and runs every test assembly in tests/ under Mono with xunit's console runner.
# Prints a closing line "N passed, N failed"; exits non-zero when the build or any test fails.
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build WiFiOwl.sln -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
# Windows sign-in to SQL Server (integrated security=sspi) goes through gss-ntlmssp: the account in NTLM_USER_FILE, else this one
[ -n "$NTLM_USER_FILE" ] || { export NTLM_USER_FILE=$PWD/ntlm_user; echo "$(hostname -s):$(whoami):standin" > "$NTLM_USER_FILE"; }
# the SQL Server stand-in that the database tests run against
stubs/SqlServer/sqlserver.sh start >/dev/null || { echo "0 passed, 1 failed"; exit 1; }
trap 'stubs/SqlServer/sqlserver.sh stop' EXIT
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mapfile -t dlls < <(dotnet sln WiFiOwl.sln list | grep '^tests/' | sed -E 's|^(tests/[^/]+)/([^/]+)\.csproj$|\1/bin/\2.dll|')
log=$(mktemp)
rc=0
for dll in "${dlls[@]}"; do
    out=$(mktemp)
    mono "$runner" "$dll" -parallel none -noshadow -verbose "$@" >"$out" 2>&1 &
    pid=$!
    # Mono may hang unloading the test domain after the last test (a timer thread aborted mid-sort, then
    # xunit's Environment.Exit); the runner is stopped 60 s after "Finished:", or after 1500 s
    for ((t = 0, left = 60; t < 1500 && left > 0; t++)); do
        kill -0 $pid 2>/dev/null || break
        grep -q '^  Finished: ' "$out" && ((left--))
        sleep 1
    done
    kill -9 $pid 2>/dev/null; wait $pid; r=$?
    tee -a "$log" < "$out"
    if grep -qE '  Total: ' "$out"; then
        [ $r -eq 0 ] || rc=$r
    else
        # no summary: the tests' own [FINISHED]/[FAIL] lines count; an assembly that never finished fails
        n=$(grep -c '\[FINISHED\] Time' "$out"); f=$(grep -c '\[FAIL\]$' "$out")
        grep -q '^  Finished: ' "$out" || { n=$((n + 1)); f=$((f + 1)); }
        echo "   $(basename "$dll" .dll)  Total: $n, Errors: 0, Failed: $f, Skipped: 0 (runner stopped)" | tee -a "$log"
        [ $f -eq 0 ] || rc=1
    fi
    rm -f "$out"
done
grep -oE 'Total: +[0-9]+, Errors: +[0-9]+, Failed: +[0-9]+, Skipped: +[0-9]+' "$log" | tr -d ',' |
  awk '{t+=$2; e+=$4; f+=$6; s+=$8} END{printf "%d passed, %d failed\n", t-f-s, f+e}'
rm -f "$log"
exit $rc
