#!/usr/bin/env bash
# Installs what the site and its tests need, builds them and starts the services they use:
# PostgreSQL with both databases, CUPS with a PDF queue and the services stand-in (stubs/services) on 127.0.0.1:5080.
# Sourced by test.sh and start.sh.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export JALDATIA_PRINTER_DIR="${JALDATIA_PRINTER_DIR:-/tmp/jaldatia-printer}"
export JALDATIA_SERVICES_STATE="${JALDATIA_SERVICES_STATE:-/tmp/jaldatia-services/transacciones.json}"
RUN_DIR="${RUN_DIR:-/tmp/jaldatia-run}"
mkdir -p "$RUN_DIR" "$JALDATIA_PRINTER_DIR"

PACKAGES="mono-complete curl postgresql cups cups-client printer-driver-cups-pdf ghostscript"
missing=""
for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

dotnet build "$ROOT/Tests/Jaldatia.Totem.Tests/Jaldatia.Totem.Tests.csproj" -nologo -v q
dotnet build "$ROOT/stubs/services/index.csproj" -c Release -nologo -v q

# PostgreSQL: LocalEntities (jaldatia_local) and TotemEntities (jaldatia_totem), with the schema
pg_ctlcluster 15 main start 2>/dev/null || true
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
for db in jaldatia_local jaldatia_totem; do
  su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='$db'\"" | grep -q 1 || su postgres -c "createdb $db"
  PGPASSWORD=postgres PGOPTIONS=--client-min-messages=warning psql -h 127.0.0.1 -U postgres -v ON_ERROR_STOP=1 -q -d "$db" -f "$ROOT/src/Jaldatia.Totem.Data/Model/schema.sql"
done

# CUPS: PrintDocument prints to the default queue, a PDF printer
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF

# The services stand-in, started anew (with an empty record when SERVICES_FRESH=1)
pkill -x index 2>/dev/null && sleep 1 || true
[ "${SERVICES_FRESH:-0}" = 1 ] && rm -f "$JALDATIA_SERVICES_STATE"
nohup "$ROOT/stubs/services/bin/Release/net10.0/index" >"$RUN_DIR/services.log" 2>&1 &
for i in $(seq 30); do curl -sf http://127.0.0.1:5080/api/soporte/1 >/dev/null && break; sleep 1; done
