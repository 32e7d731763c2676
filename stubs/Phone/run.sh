#!/usr/bin/env bash
# Starts the app on this machine: the server replacement (stubs/FendeniaServer) on a free port in
# the background, then the phone host (stubs/Phone) with the FENDENIA_* settings pointing at it.
# The phone reads its commands from standard input; the server stops when the phone exits.
#
#   stubs/Phone/run.sh [--data DIR] [--fresh]
#
# Data folder: --data DIR, else FENDENIA_DATA_DIR, else ~/.local/share/fendenia.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
phone="$root/stubs/Phone/bin/Debug/net10.0/Phone.dll"
server="$root/stubs/FendeniaServer/bin/Debug/net10.0/FendeniaServer.dll"

# Build when an output is missing or a source is newer than it.
if [ ! -f "$phone" ] || [ ! -f "$server" ] || [ -n "$(find "$root/Fendenia" "$root/FendeniaDroid" "$root/stubs" -newer "$phone" \
        \( -name '*.cs' -o -name '*.xaml' -o -name '*.csproj' -o -name '*.json' \) -not -path '*/bin/*' -not -path '*/obj/*' | head -1)" ]; then
    dotnet build "$root/stubs/Phone/Phone.csproj" -v q -nologo >&2
    dotnet build "$root/stubs/FendeniaServer/FendeniaServer.csproj" -v q -nologo >&2
fi

port=5080
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done

export FENDENIA_API_URL="http://127.0.0.1:$port"
export FENDENIA_PLACES_URL="http://127.0.0.1:$port/places"
export FENDENIA_API_PROTO_TYPE=application/x-protobuf FENDENIA_API_JSON_TYPE=application/json
export FENDENIA_API_GZIP=gzip FENDENIA_API_DEFLATE=deflate
export FENDENIA_API_HEADER_NAME=X-Fendenia-App FENDENIA_API_HEADER_VALUE=fendenia-local
export FENDENIA_DATA_DIR="${FENDENIA_DATA_DIR:-$HOME/.local/share/fendenia}"
export FENDENIA_SERVER_DATA_DIR="$(mktemp -d)"

dotnet "$server" --port "$port" > "$FENDENIA_SERVER_DATA_DIR/server.log" 2>&1 &
server_pid=$!
trap 'kill "$server_pid" 2>/dev/null || true' EXIT
# Go on once this server is the one listening (another run may have taken the port meanwhile).
until ss -ltnp "sport = :$port" | grep -q "pid=$server_pid,"; do
    kill -0 "$server_pid" 2>/dev/null || { cat "$FENDENIA_SERVER_DATA_DIR/server.log" >&2; exit 1; }
    sleep 0.2
done
echo "[run] server on $FENDENIA_API_URL (log $FENDENIA_SERVER_DATA_DIR/server.log)" >&2

dotnet "$phone" "$@"
