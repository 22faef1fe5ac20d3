# Shared by scripts/svc/*.sh: run a program in the background with its PID in run/, stop it by PID.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/run"
mkdir -p "$RUN/logs"
export MONO_IOMAP=all
bg_start() { # name command...
  local name=$1; shift
  if [ -f "$RUN/$name.pid" ] && kill -0 "$(cat "$RUN/$name.pid")" 2>/dev/null; then return 0; fi
  nohup "$@" > "$RUN/logs/$name.log" 2>&1 < /dev/null &
  echo $! > "$RUN/$name.pid"
}
pid_stop() { # name [signal]
  local f="$RUN/$1.pid" p
  p=$(cat "$f" 2>/dev/null) || return 0
  kill ${2:--TERM} "$p" 2>/dev/null
  for i in $(seq 50); do kill -0 "$p" 2>/dev/null || { rm -f "$f"; return 0; }; sleep 0.2; done
  kill -9 "$p" 2>/dev/null; rm -f "$f"
}
wait_port() { # port [seconds]
  for i in $(seq $(( ${2:-30} * 5 ))); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done
  echo "port $1 did not open" >&2; return 1
}
