#!/usr/bin/env bash
# Builds the solution, starts what the tests need on this machine (the SQL Server stand-in,
# redis-server, rabbitmq-server), runs every test under Mono, and stops what it started.
set -u
cd "$(dirname "$0")"
data=$(mktemp -d)
started=()

dotnet build -v q -nologo || exit 1

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll 14330 --data "$data/sql" --schema src/Database/Schema.sql > "$data/sql.log" 2>&1 &
sql_pid=$!

redis-server --port 16379 --save "" --appendonly no --daemonize no > "$data/redis.log" 2>&1 &
redis_pid=$!

if ! (echo > /dev/tcp/127.0.0.1/5672) 2> /dev/null; then
    rabbitmq-server > "$data/rabbit.log" 2>&1 &
    started+=(rabbit)
fi
wait_for() { timeout "$2" bash -c "until (echo > /dev/tcp/127.0.0.1/$1) 2> /dev/null; do sleep 0.5; done"; }
wait_for 14330 30 && wait_for 16379 30 && wait_for 5672 180 || { echo "a test host did not start"; cat "$data"/*.log; }

# A zone ahead of UTC, so that a date that slips to the previous day in UTC shows.
TZ=Asia/Tokyo dotnet test --no-build -nologo | tee "$data/test.log"
status=${PIPESTATUS[0]}
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$data/test.log"

kill "$sql_pid" "$redis_pid" 2> /dev/null
[[ " ${started[*]} " == *" rabbit "* ]] && rabbitmqctl stop > /dev/null 2>&1
rm -rf "$data"
exit $status
