#!/usr/bin/env bash
# Starts Retro Instant Messenger under Mono (it needs a DISPLAY), signed on to the stand-in chat
# and update server (stubs/ChatServer) on 127.0.0.1:5080, which it stops when the program exits.
# Builds first when the program has not been built. Extra arguments go to the server, such as
# --latest-version 1.5.0.0 to offer an update.
set -euo pipefail
cd "$(dirname "$0")"

app=src/bin/Release/net48/RetroInstantMessenger.exe
server=stubs/ChatServer/bin/Release/net10.0/ChatServer.dll
if [ ! -f "$app" ] || [ ! -f "$server" ]; then
    dotnet build RetroInstantMessenger.sln -c Release --nologo -v q
fi

dotnet "$server" --urls http://127.0.0.1:5080 --accounts stubs/ChatServer/accounts.json "$@" &
server_pid=$!
trap 'kill "$server_pid" 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    (echo >/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
    sleep 0.2
done

RETROIM_CHAT_URL=ws://127.0.0.1:5080/ws RETROIM_UPDATE_URL=http://127.0.0.1:5080 mono "$app"
