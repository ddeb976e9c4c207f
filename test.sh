#!/usr/bin/env bash
# Builds Retro Instant Messenger and runs its tests under Mono inside Xvfb, against the stand-in
# chat and update server (stubs/ChatServer). Installs what is missing on a Debian machine first.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-complete xvfb xauth fonts-liberation gcc libx11-dev libxss-dev; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build RetroInstantMessenger.sln -c Release --nologo -v q

work=$(mktemp -d)
servers=()
cleanup() {
    for pid in "${servers[@]}"; do kill "$pid" 2>/dev/null || true; done
    rm -rf "$work"
}
trap cleanup EXIT

# One stand-in offers a newer version, the other the program's own.
start_server() {
    dotnet stubs/ChatServer/bin/Release/net10.0/ChatServer.dll --urls "http://127.0.0.1:$1" \
        --accounts stubs/ChatServer/accounts.json "${@:2}" >"$work/server-$1.log" 2>&1 &
    servers+=($!)
    for _ in $(seq 100); do
        (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "The stand-in server on port $1 did not start" >&2
    return 1
}
start_server 5081 --latest-version 1.4.0.11
start_server 5082

export RETROIM_CHAT_URL=ws://127.0.0.1:5081/ws
export RETROIM_UPDATE_URL=http://127.0.0.1:5081
export RETROIM_TEST_SAME_VERSION_URL=http://127.0.0.1:5082

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mkdir -p "$work/home"
set +e
HOME="$work/home" xvfb-run -a -s "-screen 0 1280x1024x24" \
    mono "$runner" tests/RetroInstantMessenger.Tests/bin/Release/net48/RetroInstantMessenger.Tests.dll \
    -parallel none -noshadow "$@" 2>&1 | tee "$work/tests.log"
status=${PIPESTATUS[0]}
set -e

summary=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$work/tests.log" | tail -n 1 || true)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
if [ -z "$summary" ]; then
    echo "0 passed, 0 failed"
    exit 1
fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$total" -gt 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
