#!/usr/bin/env bash
# OBUCare start command.
#   bash obucare.sh build             install what is missing, build the solution, fetch jQuery (npm).
#   bash obucare.sh start [--reset]   build, start PostgreSQL, the SQL Server stand-in, fastcgi-mono-server4
#                                     and nginx on 127.0.0.1; runs in the foreground, Ctrl-C stops all.
#                                     --reset rebuilds the database schemas and sample rows.
#   bash obucare.sh test [args]       build, start everything with a fresh database, run tests/OBUCare.Tests
#                                     (args go to dotnet test, e.g. --filter LoginTests), stop, print "N passed, N failed".
# Settings (env): OBUCARE_PORT (8080), OBUCARE_FCGI_PORT (9000), OBUCARE_PGDB (obucare),
#                 OBUCARE_RUNDIR (<repo>/.run: logs, pids, nginx config). The stand-in port is 14330 (Web.config).
set -u
ROOT=$(cd "$(dirname "$0")" && pwd)
WEB=$ROOT/OBUCare.Web/src
export OBUCARE_PGDB=${OBUCARE_PGDB:-obucare}
export OBUCARE_RUNDIR=${OBUCARE_RUNDIR:-$ROOT/.run}
PORT=${OBUCARE_PORT:-8080}
FCGI=${OBUCARE_FCGI_PORT:-9000}
export SQLSTUB_PORT=14330
export SQLSTUB_PG="Host=/var/run/postgresql;Username=postgres;Database=$OBUCARE_PGDB"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
RUN=$OBUCARE_RUNDIR
PGCONF=/etc/postgresql/15/main
PIDS=()
PG_STARTED=

log() { echo "obucare: $*" >&2; }
die() { log "$*"; exit 1; }

install_missing() {
  local missing=() p
  for p in mono-complete mono-fastcgi-server4 nginx-light postgresql; do
    dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
  done
  command -v dotnet >/dev/null || die "the .NET SDK (dotnet) is required"
  command -v npm >/dev/null || missing+=(npm)
  if [ ${#missing[@]} -gt 0 ]; then
    log "installing ${missing[*]}"
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}" || die "apt-get failed"
  fi
}

build() {
  local lock=()
  command -v flock >/dev/null && lock=(flock /tmp/obucare-build.lock)
  log "building"
  "${lock[@]}" dotnet build "$ROOT/OBUCare.sln" -nologo -v q >"$RUN/build.log" 2>&1 \
    || { tail -n 40 "$RUN/build.log"; die "build failed (see $RUN/build.log)"; }
  if [ ! -f "$WEB/Scripts/jquery.min.js" ]; then   # jQuery for the views, from npm
    npm install --prefix "$RUN" --prefer-offline --no-save --no-audit --no-fund --silent jquery@3 >/dev/null || die "npm install jquery failed"
    cp "$RUN/node_modules/jquery/dist/jquery.min.js" "$WEB/Scripts/"
  fi
}

pg() { psql -h /var/run/postgresql -U postgres -X -q -A -t "$@"; }

start_pg() {
  if ! pg_ctlcluster 15 main status >/dev/null 2>&1; then
    log "starting PostgreSQL"
    pg_ctlcluster 15 main start || die "PostgreSQL did not start"
    PG_STARTED=1
  fi
  if ! pg -d postgres -c 'select 1' >/dev/null 2>&1; then
    # root reaches the postgres role over the socket through a peer map
    grep -q '^obucare ' $PGCONF/pg_ident.conf || printf 'obucare root postgres\nobucare postgres postgres\n' >>$PGCONF/pg_ident.conf
    sed -i 's/^\(local[[:space:]]\+all[[:space:]]\+postgres[[:space:]]\+peer\)[[:space:]]*$/\1 map=obucare/' $PGCONF/pg_hba.conf
    pg_ctlcluster 15 main reload
    sleep 1
    pg -d postgres -c 'select 1' >/dev/null || die "cannot reach PostgreSQL as postgres"
  fi
  [ "$(pg -d postgres -c "select 1 from pg_database where datname='$OBUCARE_PGDB'")" = 1 ] \
    || pg -d postgres -c "create database \"$OBUCARE_PGDB\"" || die "cannot create database $OBUCARE_PGDB"
}

wait_port() {  # port seconds pid name
  local i
  for ((i = 0; i < $2 * 2; i++)); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    kill -0 "$3" 2>/dev/null || die "$4 exited (see $RUN/$4.log)"
    sleep 0.5
  done
  die "$4 did not open port $1 (see $RUN/$4.log)"
}

stop_all() {
  local p
  trap - EXIT INT TERM
  for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null; done
  for p in "${PIDS[@]}"; do wait "$p" 2>/dev/null; done
  # PostgreSQL only if this script started it and nobody else is connected
  if [ -n "$PG_STARTED" ] && [ "$(pg -d postgres -c 'select count(*) from pg_stat_activity where datname is not null and pid <> pg_backend_pid()' 2>/dev/null)" = 0 ]; then
    pg_ctlcluster 15 main stop
  fi
}

start_all() {  # [--reset]
  local stub
  start_pg
  stub=$(dotnet msbuild "$ROOT/stubs/SqlServer" -nologo -getProperty:TargetPath 2>/dev/null)
  [ -f "$stub" ] || die "stand-in not built ($stub)"
  trap stop_all EXIT
  trap 'exit 130' INT TERM
  log "starting the SQL Server stand-in on 127.0.0.1:$SQLSTUB_PORT ${1:-}"
  (cd "$ROOT" && exec dotnet "$stub" ${1:-}) >"$RUN/sqlstub.log" 2>&1 &
  PIDS+=($!)
  wait_port "$SQLSTUB_PORT" 300 $! sqlstub
  mkdir -p "$RUN/tmp" "$RUN/nginx"
  log "starting fastcgi-mono-server4 on 127.0.0.1:$FCGI"
  (cd "$WEB" && TMPDIR=$RUN/tmp exec fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:"$FCGI") >"$RUN/fastcgi.log" 2>&1 &
  PIDS+=($!)
  wait_port "$FCGI" 60 $! fastcgi
  cat >"$RUN/nginx/nginx.conf" <<EOF
daemon off;
worker_processes 1;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 50m;
  fastcgi_read_timeout 600s;
  server {
    listen 127.0.0.1:$PORT;
    charset utf-8;  # Mono sends text/html without a charset; the controllers' script replies need it
    root $WEB;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $WEB\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI;
    }
  }
}
EOF
  log "starting nginx on 127.0.0.1:$PORT"
  nginx -e "$RUN/nginx/error.log" -c "$RUN/nginx/nginx.conf" >"$RUN/nginx.log" 2>&1 &
  PIDS+=($!)
  wait_port "$PORT" 30 $! nginx
}

cmd=${1:-}
case "$cmd" in
  build|start|test) ;;
  *) echo "usage: bash obucare.sh build | start [--reset] | test" >&2; exit 2 ;;
esac
mkdir -p "$RUN" || exit 1
RUN=$(cd "$RUN" && pwd); export OBUCARE_RUNDIR=$RUN
install_missing
build
[ "$cmd" = build ] && exit 0

if [ "$cmd" = start ]; then
  if [ "${2:-}" = --reset ]; then start_all --reset; else start_all; fi
  echo "OBUCare is running at http://127.0.0.1:$PORT/home  (Ctrl-C stops it; logs in $RUN)"
  wait -n "${PIDS[@]}"
  die "a server exited (see $RUN/*.log); stopping"
fi

start_all --reset
export OBUCARE_URL=http://127.0.0.1:$PORT
curl -s -o /dev/null -m 300 "$OBUCARE_URL/home" 2>/dev/null   # first request compiles the site
rm -rf "$RUN/test"
dotnet test "$ROOT/tests/OBUCare.Tests" --no-build -nologo --logger "trx;LogFileName=results.trx" \
  --results-directory "$RUN/test" "${@:2}" 2>&1 | tee "$RUN/test.log"
rc=${PIPESTATUS[0]}
counters=$(grep -o '<Counters [^>]*>' "$RUN/test/results.trx" 2>/dev/null)
passed=$(sed -n 's/.* passed="\([0-9]*\)".*/\1/p' <<<"$counters")
failed=$(sed -n 's/.* failed="\([0-9]*\)".*/\1/p' <<<"$counters")
errors=$(sed -n 's/.* error="\([0-9]*\)".*/\1/p' <<<"$counters")
echo "${passed:-0} passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ "$rc" = 0 ] && [ -n "$passed" ] && [ "${failed:-0}" = 0 ] && [ "$passed" -gt 0 ]
