#!/usr/bin/env bash
# Starts QuariDex here: builds it, starts the backend replacement on a loopback port, then the
# phone stand-in, which prints the screen and reads the user's commands from standard input.
set -e
cd "$(dirname "$0")"
port=${QUARIDEX_PORT:-5080}
url=http://localhost:$port
dotnet build QuariDex.sln -nologo -v q > /dev/null
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls "$url" > /dev/null 2>&1 &
backend=$!
trap 'kill $backend' EXIT
until (exec 3<> "/dev/tcp/localhost/$port") 2> /dev/null; do sleep 0.2; done
export QUARIDEX_BACKEND_URL=$url QUARIDEX_DROPBOX_URL=$url QUARIDEX_YOUTUBE_URL=$url QUARIDEX_GRAPH_URL=$url
dotnet stubs/Host/bin/Debug/net10.0/Host.dll
