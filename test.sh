#!/usr/bin/env bash
# Builds the solution, starts what the tests need on this machine (the SQL Server stand-in,
# redis-server, rabbitmq-server), runs every test under Mono, and stops what it started.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
data=$(mktemp -d)
started=()

dotnet build -v q -nologo || exit 1

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll 14330 --data "$data/sql" --schema src/Database/Schema.sql > "$data/sql.log" 2>&1 &
sql_pid=$!

redis-server --port 16379 --save "" --appendonly no --daemonize no > "$data/redis.log" 2>&1 &
redis_pid=$!

if ! rabbitmqctl status > /dev/null 2>&1; then
    rabbitmq-server > "$data/rabbit.log" 2>&1 &
    started+=(rabbit)
    rabbitmqctl wait --timeout 120 "${RABBITMQ_PID_FILE:-/var/lib/rabbitmq/mnesia/rabbit@$(hostname -s).pid}" > /dev/null 2>&1 \
        || timeout 120 bash -c 'until rabbitmqctl status > /dev/null 2>&1; do sleep 1; done'
fi
timeout 30 bash -c 'until (echo > /dev/tcp/127.0.0.1/14330) 2> /dev/null; do sleep 0.2; done'

dotnet test --no-build -nologo
status=$?

kill "$sql_pid" "$redis_pid" 2> /dev/null
[[ " ${started[*]} " == *" rabbit "* ]] && rabbitmqctl stop > /dev/null 2>&1
rm -rf "$data"
exit $status
