#!/usr/bin/env bash
# Starts the game server stand-in, runs the given command against it, then stops the server.
# Run from the project's root after dotnet build.
mono stubs/GameServer/bin/Debug/net48/GameServer.exe &
server=$!
trap 'kill $server' EXIT
sleep 2
"$@"
