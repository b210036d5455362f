#!/usr/bin/env bash
# Starts the stand-ins the Enterprise applications run against, all on 127.0.0.1: PostgreSQL
# (data under .run/pg) with the databases of db/, the SQL Server stand-in (stubs/SqlServer) and
# the stand-ins of the other servers and hosts (see README).
# Stop them with stubs/stop.sh. Safe to run again: what already runs is left running.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
PGBIN="$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)"
mkdir -p "$RUN/log"
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
wait_port() { for i in $(seq 1 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }
running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
start_bg() { name=$1; shift; nohup "$@" > "$RUN/log/$name.log" 2>&1 & echo $! > "$RUN/$name.pid"; }

# PostgreSQL, loopback only
if [ ! -f "$RUN/pg/PG_VERSION" ]; then
  mkdir -p "$RUN/pg"; [ "$(id -u)" = 0 ] && chown postgres "$RUN/pg" "$RUN/log"
  as_pg "$PGBIN/initdb" -D "$RUN/pg" -A trust -U postgres > "$RUN/log/initdb.log"
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$RUN/pg" status > /dev/null 2>&1; then
  [ "$(id -u)" = 0 ] && chown postgres "$RUN/log"
  as_pg "$PGBIN/pg_ctl" -D "$RUN/pg" -w -l "$RUN/log/postgres.log" \
    -o "-p 54320 -c listen_addresses=127.0.0.1 -k /tmp -c max_connections=300 -c fsync=off" start > /dev/null
fi
if ! psql -h 127.0.0.1 -p 54320 -U postgres -tAc "select 1 from pg_database where datname='enterprise'" | grep -q 1; then
  psql -h 127.0.0.1 -p 54320 -U postgres -qc "create database enterprise"
  "$ROOT/db/reset.sh"
fi

# SQL Server stand-in
if ! running sqlserver; then
  dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -c Release -o "$RUN/bin/SqlServer" -v q -nologo > "$RUN/log/build-sqlserver.log"
  start_bg sqlserver dotnet "$RUN/bin/SqlServer/SqlServer.dll" "$RUN/bin/SqlServer/sqlserver.json" "$ROOT/db"
fi
wait_port 1433

# reclaim-flag web service, its changes in .run/reclaimflags.json
[ -f "$RUN/reclaimflags.json" ] || echo "[]" > "$RUN/reclaimflags.json"
running reclaimflags || start_bg reclaimflags /usr/bin/python3 "$ROOT/stubs/ReclaimFlagServer/server.py" "$RUN/reclaimflags.json" 8014
wait_port 8014
# S3: npm s3rver (stubs/S3) on 127.0.0.1:4568 (ExportRosie's bucket "rosie"), data under .run/s3
if ! running s3; then
  [ -x "$RUN/npm/node_modules/.bin/s3rver" ] || npm install --prefix "$RUN/npm" --no-audit --no-fund s3rver@3.7.1 > "$RUN/log/npm.log" 2>&1
  mkdir -p "$RUN/s3"
  NODE_PATH="$RUN/npm/node_modules" start_bg s3 node "$ROOT/stubs/S3/server.js" "$RUN/s3" 4568 rosie
fi
wait_port 4568
# FTP (stubs/Ftp): the store controllers and upload hosts, folders under .run/ftp
running ftp || start_bg ftp /usr/bin/python3 "$ROOT/stubs/Ftp/server.py" "$RUN/ftp" 21
wait_port 21
# SFTP: Debian's openssh-server on 127.0.0.1:22, with the local accounts of the upload hosts
if ! (exec 3<>/dev/tcp/127.0.0.1/22) 2>/dev/null && [ "$(id -u)" = 0 ]; then
  for u in cytavio freshop; do id "$u" > /dev/null 2>&1 || { useradd -m "$u"; echo "$u:$u" | chpasswd; }; done
  mkdir -p /run/sshd; ssh-keygen -A > /dev/null
  /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o PasswordAuthentication=yes -o PidFile="$RUN/sshd.pid"
  wait_port 22
fi

# SMTP: Debian's python3-aiosmtpd on 127.0.0.1:2525, each message a file of the maildir .run/mail
running smtp || start_bg smtp /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN/mail"
wait_port 2525
# ElteNia (012): nginx on 127.0.0.1:8012 hands requests to fastcgi-mono-server4 (127.0.0.1:9012),
# Mono's ASP.NET serving the site ElteNia/web (built by dotnet build)
if ! running fastcgi; then
  ProgramData="$ROOT/instance" start_bg fastcgi fastcgi-mono-server4 /applications=/:"$ROOT/ElteNia/web" /socket=tcp:127.0.0.1:9012 /printlog
fi
# the ordering web services of Ordering (013): nginx on 127.0.0.1:8013, fastcgi-mono-server4
# (127.0.0.1:9013) serving stubs/OrderingServer/web
running fastcgi-ordering || start_bg fastcgi-ordering fastcgi-mono-server4 /applications=/:"$ROOT/stubs/OrderingServer/web" /socket=tcp:127.0.0.1:9013 /printlog
if ! running nginx; then
  mkdir -p "$RUN/nginx"
  cat > "$RUN/nginx/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/log/nginx.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/nginx; fastcgi_temp_path $RUN/nginx; proxy_temp_path $RUN/nginx; uwsgi_temp_path $RUN/nginx; scgi_temp_path $RUN/nginx;
  server {
    listen 127.0.0.1:8012;
    root $ROOT/ElteNia/web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9012;
    }
  }
  server {
    listen 127.0.0.1:8013;
    root $ROOT/stubs/OrderingServer/web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9013;
    }
  }
}
CONF
  nginx -c "$RUN/nginx/nginx.conf"
fi
wait_port 9012; wait_port 8012; wait_port 9013; wait_port 8013
# the handheld's screen for Ordering (013): Xvfb display :99
running xvfb || start_bg xvfb Xvfb :99 -screen 0 800x700x24 -nolisten tcp
for i in $(seq 1 50); do [ -S /tmp/.X11-unix/X99 ] && break; sleep 0.2; done
echo "stand-ins up"
