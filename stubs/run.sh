#!/usr/bin/env bash
# Starts the game with its stand-ins: the six boards and the admin server (on http://127.0.0.1:5080, which
# WEB_HOST points the game at), then the player (commands on standard input; arguments: serial ports).
# Stops the stand-ins when the player ends.
cd "$(dirname "$0")/.."
dotnet build player -v q -nologo > /dev/null && dotnet build stubs/ScoreServer -v q -nologo > /dev/null || exit 1
export WEB_HOST=${WEB_HOST:-http://127.0.0.1:5080}
bash stubs/arduinos.sh & boards=$!
dotnet stubs/ScoreServer/bin/Debug/net10.0/ScoreServer.dll --urls "$WEB_HOST" > /tmp/scoreserver.log 2>&1 & server=$!
trap 'kill $boards $server' EXIT
until curl -s "$WEB_HOST" > /dev/null; do sleep 0.2; done
player/bin/Debug/net10.0/FastFeet "$@"
