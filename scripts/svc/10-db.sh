#!/usr/bin/env bash
# MariaDB in Oracle mode standing in for the Oracle database TCMR, on 127.0.0.1:3307 (data in run/db).
# The first start, and a start after db/*.sql changed, (re)creates TCMR from db/schema.sql (the model), db/extra.sql and db/oracle_compat.sql.
. "$(dirname "$0")/../lib.sh"
DATA="$RUN/db" SOCK="$RUN/db.sock" SQL=("$ROOT/db/schema.sql" "$ROOT/db/extra.sql" "$ROOT/db/oracle_compat.sql")
OPTS=(--defaults-file="$ROOT/db/my.cnf" --datadir="$DATA" --socket="$SOCK" --user="$(id -un)")
sql() { mariadb --no-defaults --socket="$SOCK" -uroot "$@"; }
case "$1" in
  start)
    [ -d "$DATA/mysql" ] || mariadb-install-db "${OPTS[@]}" --auth-root-authentication-method=socket --skip-test-db > "$RUN/logs/db-init.log" 2>&1 || { cat "$RUN/logs/db-init.log" >&2; exit 1; }
    bg_start db mariadbd "${OPTS[@]}" --log-error="$RUN/logs/db.err"
    wait_port 3307 60 || { tail -20 "$RUN/logs/db.err" >&2; exit 1; }
    sum=$(cat "${SQL[@]}" | sha1sum)
    if [ "$sum" != "$(cat "$DATA/schema.sum" 2>/dev/null)" ]; then
      { echo "DROP DATABASE IF EXISTS TCMR; CREATE DATABASE TCMR;"
        echo "CREATE OR REPLACE USER 'TCMR'@'%' IDENTIFIED BY 'tcmr'; GRANT ALL ON TCMR.* TO 'TCMR'@'%';"; } | sql || exit 1
      for f in "${SQL[@]}"; do sql TCMR < "$f" || exit 1; done
      echo "$sum" > "$DATA/schema.sum"
    fi ;;
  stop) pid_stop db ;;
esac
