#!/usr/bin/env bash
# Serves the site (src/Jaldatia.Totem.Web, built beforehand) on http://127.0.0.1:8080/:
# nginx (config of its own) -> fastcgi-mono-server4 on 127.0.0.1:9000. Idempotent: if the site already
# answers, it does nothing. Both run in the background; logs and pids in $JALDATIA_SERVE_DIR
# (default /tmp/jaldatia-serve), which is also the fastcgi server's working directory: under Mono the
# kiosk's "C:/Temp/cafe.jpg" (TotemController.Transparency) is $JALDATIA_SERVE_DIR/C:/Temp/cafe.jpg.
# Stop with: ./serve.sh stop
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
SITE="$ROOT/src/Jaldatia.Totem.Web"
RUN="${JALDATIA_SERVE_DIR:-/tmp/jaldatia-serve}"
URL="http://127.0.0.1:8080/"
mkdir -p "$RUN/C:/Temp"

stop() {
  for name in nginx fastcgi; do
    if [ -f "$RUN/$name.pid" ]; then
      pid="$(cat "$RUN/$name.pid")"
      if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
        if [ "$name" = fastcgi ]; then kill -- "-$pid" 2>/dev/null || kill "$pid" 2>/dev/null || true; else kill "$pid" 2>/dev/null || true; fi
        for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
        kill -9 "$pid" 2>/dev/null || true
      fi
      rm -f "$RUN/$name.pid"
    fi
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi

running() { [ -f "$RUN/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null &&
            [ -f "$RUN/fastcgi.pid" ] && kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null; }
if running && curl -s -o /dev/null --max-time 60 "$URL"; then echo "serve.sh: already serving $URL"; exit 0; fi
stop

missing=""
for p in mono-fastcgi-server4 nginx-light; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
[ -f "$SITE/bin/Jaldatia.Totem.Web.dll" ] || { echo "serve.sh: build the site first (dotnet build Tests/Jaldatia.Totem.Tests/Jaldatia.Totem.Tests.csproj)" >&2; exit 1; }

mkdir -p "$RUN/nginx-tmp" && chmod 777 "$RUN/nginx-tmp"
cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $RUN/nginx.pid.nginx;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx-tmp;
  fastcgi_temp_path $RUN/nginx-tmp;
  proxy_temp_path $RUN/nginx-tmp;
  client_max_body_size 20m;
  fastcgi_read_timeout 300s;
  server {
    listen 127.0.0.1:8080;
    root $SITE;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

# fastcgi: own session (setsid) so that stop can end its whole group; stubs/ first on its PATH (ShutDown).
cd "$RUN"
PATH="$ROOT/stubs:$PATH" JALDATIA_PRINTER_DIR="${JALDATIA_PRINTER_DIR:-/tmp/jaldatia-printer}" \
  setsid fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 \
  >"$RUN/fastcgi.log" 2>&1 < /dev/null &
echo $! > "$RUN/fastcgi.pid"
mkdir -p "${JALDATIA_PRINTER_DIR:-/tmp/jaldatia-printer}"
nginx -c "$RUN/nginx.conf" >"$RUN/nginx.log" 2>&1 < /dev/null &
echo $! > "$RUN/nginx.pid"

# Wait until the site answers (any HTTP status; the first request compiles the application).
for i in $(seq 1 120); do
  code="$(curl -s -o /dev/null -w '%{http_code}' --max-time 120 "$URL" || true)"
  if [ -n "$code" ] && [ "$code" != 000 ] && [ "$code" != 502 ]; then echo "serve.sh: serving $URL (HTTP $code); logs in $RUN"; exit 0; fi
  kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || { echo "serve.sh: fastcgi-mono-server4 ended, see $RUN/fastcgi.log" >&2; exit 1; }
  kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null || { echo "serve.sh: nginx ended, see $RUN/nginx-error.log" >&2; exit 1; }
  sleep 1
done
echo "serve.sh: $URL does not answer, see $RUN" >&2
exit 1
