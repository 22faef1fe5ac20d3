#!/usr/bin/env bash
# The SMS gateway stand-in (stubs/SmsStandIn) on 127.0.0.1:8092; it records calls in run/sms-messages.log.
. "$(dirname "$0")/../lib.sh"
case "$1" in
  start) bg_start sms mono "$ROOT/stubs/SmsStandIn/bin/Debug/net48/SmsStandIn.exe" http://127.0.0.1:8092/ "$RUN/sms-messages.log"
         wait_port 8092 ;;
  stop)  pid_stop sms ;;
esac
