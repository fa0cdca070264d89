#!/usr/bin/env bash
# Builds the service and runs its tests against a local RabbitMQ broker (installed and started when needed).
set -euo pipefail
cd "$(dirname "$0")"
bash scripts/broker.sh
dotnet test Ixdalin.Intrusion.slnx "$@"
