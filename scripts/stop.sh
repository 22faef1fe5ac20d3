#!/usr/bin/env bash
# Stops what scripts/start.sh started, in reverse order, by PID.
cd "$(dirname "$0")/.."
for s in $(ls -r scripts/svc/*.sh 2>/dev/null); do bash "$s" stop; done
echo "stopped"
