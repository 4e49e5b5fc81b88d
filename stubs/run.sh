#!/usr/bin/env bash
# Wiring for the stand-ins: builds everything, starts stubs/Server (the app's web API and the SMS
# gateway) in the background, points the app's http and https at it through proxy settings and
# its local files at .run/data, runs the command it is given, then stops the server.
# Usage: bash stubs/run.sh COMMAND...   (STUB_PORT chooses the port, 18080 unless set)
set -euo pipefail
cd "$(dirname "$0")/.."
run=$PWD/.run
mkdir -p "$run"
dotnet build M.slnx > "$run/build.log" || { cat "$run/build.log"; exit 1; }
port=${STUB_PORT:-18080}
export STUB_STATE=$run/state.json STUB_OUTBOX=$run/outbox.txt
rm -f "$run/cert.pem"
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" "$STUB_STATE" "$STUB_OUTBOX" "$run/cert.pem" \
  app.example talrerix.example control.msg91.com &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 100); do [ -s "$run/cert.pem" ] && break; sleep 0.2; done
unset no_proxy NO_PROXY HTTP_PROXY HTTPS_PROXY
export http_proxy=http://127.0.0.1:$port https_proxy=http://127.0.0.1:$port SSL_CERT_FILE=$run/cert.pem XDG_DATA_HOME=$run/data
"$@"
