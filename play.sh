#!/usr/bin/env bash
# The start: builds the player and the stand-in server, starts the server on 127.0.0.1 (port from GAME_SERVER_PORT,
# 8090 if unset), runs the player with its arguments pointed at it, and stops the server after.
set -e
cd "$(dirname "$0")"
dotnet build player -v q -nologo >/dev/null
dotnet build stubs/server -v q -nologo >/dev/null
export GAME_SERVER="http://127.0.0.1:${GAME_SERVER_PORT:-8090}"
mono stubs/server/bin/Debug/net48/Server.exe >/dev/null &
server=$!
trap 'kill $server' EXIT
sleep 1
mono player/bin/Debug/net48/Player.exe "$@"
