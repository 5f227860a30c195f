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
timeout 1500 mono "$runner" "${dlls[@]}" -parallel none -noshadow "$@" 2>&1 | tee "$log"
rc=$?
grep -oE 'Total: +[0-9]+, Errors: +[0-9]+, Failed: +[0-9]+, Skipped: +[0-9]+' "$log" | tr -d ',' |
  awk '{t+=$2; e+=$4; f+=$6; s+=$8} END{printf "%d passed, %d failed\n", t-f-s, f+e}'
rm -f "$log"
exit $rc
