#!/usr/bin/env bash
# Start script for running the installer here: serves stubs/downloads (the download server's stand-in)
# with Python's http.server on 127.0.0.1 and a free port, points the installer at it, makes Windows'
# Uninstall key in Mono's registry, puts stubs/ (cmd.exe's stand-in) first on PATH and runs the installer.
# Usage: bash stubs/run.sh [-uninstall]   (build first with: dotnet build src)
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$port" --bind 127.0.0.1 --directory "$stubs/downloads" >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
export PXPM_DOWNLOAD_URL="http://127.0.0.1:$port/pxpm.exe" PXPM_VERSION_URL="http://127.0.0.1:$port/version"
export PATH="$stubs:$PATH"
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall"
sleep 1
mono "$stubs/../src/bin/Debug/net48/pxpm_installer.exe" "$@"
