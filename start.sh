#!/usr/bin/env bash
# Starts the stand-in servers and the app in the console host. Usage: ./start.sh [DATA_FOLDER] [PORT]
set -euo pipefail
cd "$(dirname "$0")"
data=${1:-/tmp/folio-data}
port=${2:-8089}
dotnet build -v q -nologo Folio.sln >/dev/null
store=$(mktemp -d)
cp -r stubs/Servers/store/. "$store"
dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll "$port" "$store" &
server=$!
trap 'kill $server; rm -rf "$store"' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do kill -0 $server; sleep 0.2; done
HTTP_PROXY=http://127.0.0.1:$port dotnet launcher/bin/Debug/net10.0/Launcher.dll "$data" "$PWD/001_FolioSamplemaster"
