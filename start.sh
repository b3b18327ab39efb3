#!/bin/bash
# Starts (or restarts) the site: SQL Server stand-in, fastcgi-mono-server4, nginx on 127.0.0.1, then one request.
# Ports: SITE_PORT (8080, nginx), FCGI_PORT (9000), SQL_PORT (14333; Web.config names it). State and logs: data/.
# ./start.sh stop  stops what an earlier run started.
set -u
# the daemons below must not inherit a lock fd of a caller's `flock /tmp/site.lock ./start.sh` (it would never be freed)
for f in /proc/$$/fd/*; do [ "$(readlink "$f")" = /tmp/site.lock ] && eval "exec ${f##*/}>&-"; done
ROOT=$(cd "$(dirname "$0")" && pwd); DATA=$ROOT/data; RUN=$DATA/run; LOG=$DATA/logs
CLOUD_PORTS="18080 8090"; SITE_PORT=${SITE_PORT:-8080}; FCGI_PORT=${FCGI_PORT:-9000}; SQL_PORT=${SQL_PORT:-14333}
WEB=$ROOT/005_SiteInterface/src; SQLDLL=$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll
CLOUDDLL=$ROOT/stubs/Clouds/bin/Release/net10.0/Clouds.dll
mkdir -p "$RUN" "$LOG" "$DATA/db" "$DATA/photo" "$DATA/ai" "$DATA/blacklist" "$DATA/bs" "$DATA/nginx"

stop() {
  [ -f "$RUN/nginx.pid" ] && nginx -p "$DATA/nginx" -e "$LOG/nginx-error.log" -c "$RUN/nginx.conf" -s stop 2>/dev/null
  for n in fastcgi clouds sqlserver; do
    [ -f "$RUN/$n.pid" ] && kill "$(cat "$RUN/$n.pid")" 2>/dev/null; rm -f "$RUN/$n.pid"
  done
  for p in $SITE_PORT $FCGI_PORT $SQL_PORT $CLOUD_PORTS; do waitport $p down; done
}
waitport() { # port up|down [seconds]
  for _ in $(seq 1 $((${3:-30} * 2))); do
    if (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; then [ "$2" = up ] && return 0; else [ "$2" = down ] && return 0; fi
    sleep 0.5
  done; echo "port $1 not $2" >&2; return 1
}
stop; [ "${1:-}" = stop ] && exit 0

# build what is missing
[ -f "$SQLDLL" ] || dotnet build -c Release "$ROOT/stubs/SqlServer" >"$LOG/build-sqlserver.log" 2>&1 || { echo "stand-in build failed: $LOG/build-sqlserver.log"; exit 1; }
[ -f "$CLOUDDLL" ] || dotnet build -c Release "$ROOT/stubs/Clouds" >"$LOG/build-clouds.log" 2>&1 || { echo "stand-in build failed: $LOG/build-clouds.log"; exit 1; }
[ -f "$WEB/bin/Site_Interface.dll" ] || dotnet build "$ROOT/005_SiteInterface/Site_Interface.csproj" >"$LOG/build-site.log" 2>&1 || { echo "site build failed: $LOG/build-site.log"; exit 1; }

printf '<appSettings>\n%s\n</appSettings>\n' "$(for k in HRServerPhotoPath:photo photo:ai FaceBlacklist:blacklist BSPath:bs; do
  echo "  <add key=\"${k%%:*}\" value=\"$DATA/${k#*:}\" />"; done)" >"$RUN/paths.config"

nohup dotnet "$SQLDLL" "$SQL_PORT" "$WEB/App_Data/schema.sql" "$DATA/db" >"$LOG/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"; waitport "$SQL_PORT" up || exit 1

# the outside servers the site calls (stubs/Clouds)
nohup dotnet "$CLOUDDLL" $CLOUD_PORTS >"$LOG/clouds.log" 2>&1 &
echo $! >"$RUN/clouds.pid"; for p in $CLOUD_PORTS; do waitport $p up || exit 1; done

cd "$ROOT"
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$WEB" /root="$ROOT" /socket=tcp:127.0.0.1:$FCGI_PORT \
  /logfile="$LOG/fastcgi.log" /loglevels=Standard >"$LOG/fastcgi.out" 2>&1 &
echo $! >"$RUN/fastcgi.pid"; waitport "$FCGI_PORT" up || exit 1

cat >"$RUN/nginx.conf" <<EOF
pid $RUN/nginx.pid;
error_log $LOG/nginx-error.log;
events {}
http {
  access_log $LOG/nginx-access.log;
  client_max_body_size 100m;
  client_body_temp_path $DATA/nginx/body; fastcgi_temp_path $DATA/nginx/fcgi; proxy_temp_path $DATA/nginx/proxy;
  uwsgi_temp_path $DATA/nginx/uwsgi; scgi_temp_path $DATA/nginx/scgi;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $WEB;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300;
    }
  }
}
EOF
nginx -p "$DATA/nginx" -e "$LOG/nginx-error.log" -c "$RUN/nginx.conf" || exit 1
waitport "$SITE_PORT" up || exit 1

# first request: compiles Global.asax and runs Application_Start
code=$(curl -s -o "$LOG/first-request.html" -w '%{http_code}' --max-time 300 "http://127.0.0.1:$SITE_PORT/Test.aspx")
echo "site on http://127.0.0.1:$SITE_PORT (Test.aspx: HTTP $code $(grep -o '<div>[^<]*</div>' "$LOG/first-request.html"), logs in $LOG)"
[ "$code" = 200 ]
