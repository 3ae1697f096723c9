#!/usr/bin/env bash
# Builds and prepares everything (prepare.sh), serves the site (serve.sh) and stays up until Ctrl-C,
# then stops nginx and the fastcgi server.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
cd "$ROOT"
. ./prepare.sh
cd "$ROOT"
RUN="${JALDATIA_SERVE_DIR:-/tmp/jaldatia-serve}"
TAIL=""
parar() {
  set +e
  [ -n "$TAIL" ] && kill "$TAIL" 2>/dev/null
  "$ROOT/serve.sh" stop
  echo; echo "Sitio detenido."
}
trap parar EXIT
trap 'exit 0' INT TERM
"$ROOT/serve.sh"
cat <<MSG

Jaldatia Totem:   http://127.0.0.1:8080/   (el kiosco)
Administración:   botón "Administración" del kiosco (código de acceso del totem)
Logs:             $RUN   (fastcgi.log, nginx-*.log)
Ctrl-C para detener.

MSG
tail -n 0 -F "$RUN/fastcgi.log" "$RUN/nginx-error.log" &
TAIL=$!
wait "$TAIL"
