#!/usr/bin/env bash
# Builds, starts the store stand-in in the background, runs the app (the example does the phone's
# part) with http_proxy pointing at it, and stops the server when the app ends. The person's input is
# read from standard input, one line each (see Device.Perform in stubs/WindowsPhone/StandIn.cs).
set -euo pipefail
cd "$(dirname "$0")/.."
port=${STORE_PORT:-5080}
log=${STORE_LOG:-${TMPDIR:-/tmp}/alviro-store.log}
dotnet build AlviRo.sln --nologo -v q >&2
dotnet stubs/AppStoreServer/bin/Debug/net10.0/AppStoreServer.dll --urls "http://127.0.0.1:$port" > "$log" 2>&1 &
server=$!
trap 'kill $server; echo "store log: $log" >&2' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
