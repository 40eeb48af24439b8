#!/usr/bin/env bash
# Starts the game with its stand-ins: the six boards, then the player (commands on standard input).
# Stops the boards when the player ends. Arguments go to the player (serial port names).
cd "$(dirname "$0")/.."
dotnet build player -v q -nologo > /dev/null || exit 1
bash stubs/arduinos.sh & boards=$!
trap 'kill $boards' EXIT
sleep 0.5
player/bin/Debug/net10.0/FastFeet "$@"
