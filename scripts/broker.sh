#!/usr/bin/env bash
# Installs Debian's rabbitmq-server when it is missing and starts it on 127.0.0.1 when it is not running.
set -euo pipefail
export RABBITMQ_NODENAME=rabbit@localhost RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
export PATH="$PATH:/usr/sbin"
if ! command -v rabbitmq-server >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq rabbitmq-server >/dev/null
fi
if ! rabbitmqctl -n rabbit@localhost status >/dev/null 2>&1; then
  rabbitmq-server -detached
  for _ in $(seq 1 60); do
    rabbitmqctl -n rabbit@localhost await_startup >/dev/null 2>&1 && break
    sleep 2
  done
fi
rabbitmqctl -n rabbit@localhost await_startup >/dev/null
