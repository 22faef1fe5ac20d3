#!/usr/bin/env bash
# The site (NiisApiGateway, IIS's stand-in): fastcgi-mono-server4 on 127.0.0.1:9000 behind
# nginx on 127.0.0.1:8091. Usage: 50-site.sh start|stop
source "$(dirname "$0")/../lib.sh"
URL=http://127.0.0.1:8091
case "$1" in
  start)
    mkdir -p "$RUN/nginx"
    sed -e "s|@ROOT@|$ROOT|g" -e "s|@RUN@|$RUN|g" "$ROOT/scripts/site/nginx.conf" > "$RUN/nginx/nginx.conf"
    bg_start fastcgi fastcgi-mono-server4 /applications=/:"$ROOT/NiisApiGateway" /socket=tcp:127.0.0.1:9000 \
      /logfile="$RUN/logs/fastcgi-server.log"
    wait_port 9000 || exit 1
    [ -f "$RUN/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null || nginx -c "$RUN/nginx/nginx.conf" || exit 1
    wait_port 8091 || exit 1
    # The first request starts the application (Global.Application_Start, OWIN Startup).
    curl -s -o /dev/null --max-time 120 "$URL/" || true
    echo "site: $URL (token: POST $URL/auth)" ;;
  stop)
    pid_stop nginx -QUIT
    pid_stop fastcgi ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
