#!/usr/bin/env bash
# Builds everything, prepares the services the tests use, serves the site and runs the xunit tests under Mono.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
SERVICES_FRESH=1 . "$ROOT/prepare.sh"

# Serve the site for the tests over HTTP; stop it and the services stand-in afterwards
trap '"$ROOT/serve.sh" stop; pkill -x index || true' EXIT
"$ROOT/serve.sh" stop
"$ROOT/serve.sh"

RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
WORK="$(mktemp -d)"
cd "$WORK"
status=0
mono "$RUNNER" "$ROOT/Tests/Jaldatia.Totem.Tests/bin/Jaldatia.Totem.Tests.dll" -noshadow | tee "$WORK/out.txt" || status=$?
total=$(sed -n 's/.*Total: \([0-9]*\).*/\1/p' "$WORK/out.txt" | tail -1)
failed=$(sed -n 's/.*Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2/p' "$WORK/out.txt" | tail -1 | awk '{print $1+$2}')
echo "tests: $(( ${total:-0} - ${failed:-0} )) passed, ${failed:-0} failed"
exit $status
