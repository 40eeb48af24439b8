#!/usr/bin/env bash
# Stand-in for the six Arduino boards: six socat pty pairs. The game opens DIR/port0..port5;
# DIR/dev0..dev5 is the board's side: `echo 5 > DIR/dev3` is a hit on sensor 3,
# `cat DIR/dev3` shows what the game sends to board 3. DIR is the first argument, else /tmp/arduino.
dir=${1:-/tmp/arduino}
mkdir -p "$dir"
for i in 0 1 2 3 4 5; do
    socat pty,raw,echo=0,link="$dir/port$i" pty,raw,echo=0,link="$dir/dev$i" &
done
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit' TERM INT
wait
