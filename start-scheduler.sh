#!/usr/bin/env bash
# Starts the DALIBuildings scheduler service in the foreground under mono-service, with the
# stand-ins it needs here: the SQL Server stand-in on 127.0.0.1:1433 (database file
# data/DALIBuildings.db, made from the install script when it does not exist yet) and one line
# controller stand-in on 127.0.0.2 (controller 1 of site 1, ballasts 0-3 on line A, logging every
# frame it receives). Ctrl+C stops all three. Build first: dotnet build DaliBuilding.sln
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

mkdir -p data
script=()
[ -f data/DALIBuildings.db ] || script=(--script 003_DaliBuildingApplications/src/Resources/db/install/DALIBuildings.sql)
dotnet stubs/SqlServer/bin/Debug/SqlServer.dll --port 1433 --db data/DALIBuildings.db --database DALIBuildings "${script[@]}" &
sql=$!
mono stubs/LineController/bin/Debug/LineController.exe --controller 127.0.0.2:1:1 --ecg A:0-3 --log &
controller=$!
until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 0.5; done

cd 001_DALIScheduler/bin/Debug
mono-service --no-daemon -l:/tmp/DALIScheduler.lock -n:DALIBuildingsScheduler.vNEW DALIScheduler.exe &
service=$!
trap 'kill $service $controller $sql 2>/dev/null' INT TERM EXIT
wait $service
