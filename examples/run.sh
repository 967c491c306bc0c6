#!/usr/bin/env bash
# Builds the example and the player stand-in, starts the player on 127.0.0.1 (a free port),
# runs the example in both modes against it, and stops the player.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -v q -nologo stubs/player >/dev/null
dotnet build -v q -nologo examples >/dev/null
coproc PLAYER { exec dotnet stubs/player/bin/Debug/net10.0/player.dll 0 examples/scene.wrl; }
trap 'kill $PLAYER_PID 2>/dev/null' EXIT
read -r line <&"${PLAYER[0]}"
dotnet examples/bin/Debug/net10.0/Example.dll "${line##*:}" examples/scene.wrl
