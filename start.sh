#!/usr/bin/env bash
# Starts the SQL Server stand-in (creating the database from src/Database/VPAR.sql the first time)
# and then VPAR.exe under Mono, with Xvfb where there is no display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build VPAR.slnx -v q -nologo
mkdir -p data
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 51433 data/VPAR.db src/Database/VPAR.sql > data/sqlserver.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do grep -q listening data/sqlserver.log && break; sleep 0.2; done
run="mono src/bin/Debug/net48/VPAR.exe"
if [ -z "${DISPLAY:-}" ]; then run="xvfb-run -a $run"; fi
MONO_IOMAP=all $run
