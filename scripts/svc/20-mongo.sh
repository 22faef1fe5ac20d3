#!/usr/bin/env bash
# MongoDB stand-in (stubs/MongoStandIn) on 127.0.0.1:27017: start|stop, PID in run/mongo.pid.
. "$(dirname "$0")/../lib.sh"
case "$1" in
  start) bg_start mongo mono "$ROOT/stubs/MongoStandIn/bin/MongoStandIn.exe" 27017 && wait_port 27017 ;;
  stop) pid_stop mongo ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
