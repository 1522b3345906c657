#!/usr/bin/env bash
# Builds, starts the server stand-in on this machine, runs the example against it and stops the server again.
set -e
cd "$(dirname "$0")/.."
dotnet build -v q --nologo -clp:ErrorsOnly
port=${PORT:-8765}
out=$(mktemp -d)
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" stubs/Server/data.json "$out/events.json" &
server=$!
trap 'kill $server' EXIT
for i in $(seq 50); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
WWW_BASE_URL="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
echo "Events the server holds:"
cat "$out/events.json"
