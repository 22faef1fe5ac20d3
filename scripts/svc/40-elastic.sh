#!/usr/bin/env bash
# The Elasticsearch stand-in (stubs/ElasticStandIn) on 127.0.0.1:9200: start|stop, PID in run/elastic.pid.
. "$(dirname "$0")/../lib.sh"
case "$1" in
  start) bg_start elastic mono "$ROOT/stubs/ElasticStandIn/bin/Debug/net48/ElasticStandIn.exe" http://127.0.0.1:9200/ && wait_port 9200 ;;
  stop) pid_stop elastic ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
