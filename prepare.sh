#!/usr/bin/env bash
# Installs what the site and its tests need, builds them and starts the services they use.
# Sourced by test.sh and start.sh.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"

PACKAGES="mono-complete"
missing=""
for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

dotnet build "$ROOT/Tests/Jaldatia.Totem.Tests/Jaldatia.Totem.Tests.csproj" -nologo -v q
