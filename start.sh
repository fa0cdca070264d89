#!/usr/bin/env bash
# Starts the intrusion service with what it needs: the local RabbitMQ broker, the AMS stand-in (stubs/ams serve,
# its output in .run/ams.log) and the ACE data file .run/ace-data.json (a copy of stubs/ace-data.json).
set -euo pipefail
cd "$(dirname "$0")"
bash scripts/broker.sh
dotnet build Ixdalin.Intrusion.slnx -v q -nologo
mkdir -p .run
[ -f .run/ace-data.json ] || cp stubs/ace-data.json .run/ace-data.json
stubs/ams serve > .run/ams.log 2>&1 &
ams_pid=$!
trap 'kill $ams_pid 2>/dev/null' EXIT
until grep -q "AMS peers serving" .run/ams.log; do sleep 0.5; done
cd src/Ixdalin.Intrusion.Api/bin/Debug/net10.0
DatabaseOptions__ConnectionString="Data Source=$OLDPWD/.run/ace-data.json" dotnet Ixdalin.Intrusion.Api.dll
