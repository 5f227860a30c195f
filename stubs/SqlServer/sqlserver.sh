#!/bin/bash
# Stands in for Microsoft SQL Server: starts or stops the stand-in (SqlServerStandIn, a net10.0 program run with dotnet).
# Usage: stubs/SqlServer/sqlserver.sh start|stop
# Settings: SQLSERVER_STANDIN_PORT (default 1433), SQLSERVER_STANDIN_DATA (default /var/tmp/sqlserver-standin).
# start builds it, runs it in the background and waits until 127.0.0.1:<port> answers; stop ends it by its pid.
here=$(cd "$(dirname "$0")" && pwd)
port=${SQLSERVER_STANDIN_PORT:-1433}
pidf=/tmp/sqlserver-standin-$port.pid
log=/tmp/sqlserver-standin-$port.log
case "$1" in
start)
    if [ -f "$pidf" ] && kill -0 "$(cat "$pidf")" 2>/dev/null; then echo "SQL Server stand-in already running on port $port"; exit 0; fi
    dotnet build "$here/SqlServerStandIn.csproj" -nologo -v q >"$log" 2>&1 || { cat "$log"; exit 1; }
    nohup dotnet "$here/bin/SqlServerStandIn.dll" --port "$port" >"$log" 2>&1 &
    echo $! >"$pidf"
    for i in $(seq 1 150); do
        if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then cat "$log"; exit 0; fi
        kill -0 "$(cat "$pidf")" 2>/dev/null || break
        sleep 0.2
    done
    echo "SQL Server stand-in did not start:"; cat "$log"; rm -f "$pidf"; exit 1;;
stop)
    if [ -f "$pidf" ]; then kill "$(cat "$pidf")" 2>/dev/null; rm -f "$pidf"; fi;;
*)
    echo "usage: $0 start|stop"; exit 2;;
esac
