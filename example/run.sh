#!/usr/bin/env bash
# Starts the SQL Server stand-in with the example's data, runs the example, and stops the stand-in.
set -u
cd "$(dirname "$0")/.."
data=$(mktemp -d)
dotnet build -v q -nologo example/Example.csproj > /dev/null && dotnet build -v q -nologo stubs/SqlServer/SqlServer.csproj > /dev/null || exit 1
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll 14331 --data "$data" --schema src/Database/Schema.sql \
    --load NUEVA_CENTRAL=example/data.sql > "$data/sql.log" 2>&1 &
pid=$!
timeout 30 bash -c 'until (echo > /dev/tcp/127.0.0.1/14331) 2> /dev/null; do sleep 0.2; done'
mono example/bin/Debug/net48/Example.exe "$@"
status=$?
kill "$pid"
rm -rf "$data"
exit $status
