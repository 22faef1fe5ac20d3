#!/usr/bin/env bash
# The remote-services stand-in (stubs/RemoteStandIn): HTTP on 127.0.0.1:8093, SMTP on 127.0.0.1:2525; it records mail in run/mail-messages.log.
. "$(dirname "$0")/../lib.sh"
case "$1" in
  start) bg_start remote mono "$ROOT/stubs/RemoteStandIn/bin/Debug/net48/RemoteStandIn.exe" http://127.0.0.1:8093/ 2525 "$RUN/mail-messages.log"
         wait_port 8093 && wait_port 2525 ;;
  stop)  pid_stop remote ;;
esac
