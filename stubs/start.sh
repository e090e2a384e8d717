#!/usr/bin/env bash
# Starts the stand-ins: the Debian PostgreSQL cluster, a fresh database from stubs/db, and the
# stand-in app server in the background (log and PID in stubs/AppServer). Can be run again.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${APPSERVER_PORT:-5080}
base="http://127.0.0.1:$port/"

pg_ctlcluster --skip-systemctl-redirect "$(ls /etc/postgresql)" main start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c "psql -q -o /dev/null -v ON_ERROR_STOP=1" <<SQL
select pg_terminate_backend(pid) from pg_stat_activity where datname = 'appserver';
drop database if exists appserver;
do \$\$ begin
  if not exists (select 1 from pg_roles where rolname = 'appserver') then
    create role appserver login password 'appserver';
  end if;
end \$\$;
create database appserver owner appserver;
SQL
for f in "$here"/db/*.sql; do
  PGPASSWORD=appserver psql -q -v ON_ERROR_STOP=1 -v base="$base" -h 127.0.0.1 -U appserver -d appserver -f "$f"
done

pidfile="$here/AppServer/appserver.pid"
if [ -f "$pidfile" ]; then kill "$(cat "$pidfile")" 2>/dev/null || true; rm -f "$pidfile"; fi
dotnet build -v q -nologo "$here/AppServer/AppServer.csproj" -o "$here/AppServer/bin/out"
APPSERVER_PORT=$port setsid nohup dotnet "$here/AppServer/bin/out/AppServer.dll" \
  > "$here/AppServer/appserver.log" 2>&1 < /dev/null &
echo $! > "$pidfile"
for i in $(seq 60); do
  curl -s -o /dev/null "$base" && exit 0
  sleep 1
done
echo "the stand-in app server did not answer; see $here/AppServer/appserver.log" >&2
exit 1
