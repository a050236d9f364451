#!/usr/bin/env bash
# The start: the game server stand-in (started in the background unless one already answers on the
# port), then one device of the game against it, reading typed device lines from standard input.
# Usage: ./start.sh [DEVICE_FOLDER] [PORT]   (a second folder is a second device on the same server)
set -euo pipefail
cd "$(dirname "$0")"
port=${2:-5080}
export DOMINO_SERVER="http://127.0.0.1:$port/"
export DOMINO_DATA="${1:-$PWD/.devices/device1}"
mkdir -p "$DOMINO_DATA" .devices
dotnet build -v q -nologo example/Example.csproj >&2
dotnet build -v q -nologo stubs/Server/Server.csproj >&2
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  nohup dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > "$PWD/.devices/server-$port.log" 2>&1 &
  echo "server stand-in started (pid $!), log in .devices/server-$port.log" >&2
  until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
fi
exec dotnet example/bin/Debug/net10.0/Example.dll
