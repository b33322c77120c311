#!/usr/bin/env bash
# The start: builds, starts the game server stand-in in the background, waits for its ports,
# runs the host in the foreground and stops the server when the host exits.
# Usage: ./run.sh [--scene NAME] [--data DIR] [--latest-version V] [--matchmaking off]
set -euo pipefail
cd "$(dirname "$0")"
host_args=(); server_args=()
while [ $# -gt 0 ]; do
    case "$1" in
        --latest-version) server_args+=("$1" "$2"); shift 2 ;;
        *) host_args+=("$1"); shift ;;
    esac
done
dotnet build host/Host.csproj -v q -nologo -clp:ErrorsOnly >&2
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo -clp:ErrorsOnly >&2
mkdir -p "$HOME/.game-server"
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --storage "$HOME/.game-server/storage.json" "${server_args[@]}" >/tmp/gameserver.$$.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for port in 8000 7350; do
    for _ in $(seq 100); do
        (echo >/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.1
    done
done
dotnet host/bin/Debug/net10.0/Host.dll "${host_args[@]}"
