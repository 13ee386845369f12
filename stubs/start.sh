#!/usr/bin/env bash
# Starts NorneRo on this machine with its stand-ins: the server replacement (stubs/Servers, on
# 127.0.0.1:8089, data copied from stubs/Servers/data), the device library, fexplore.exe and
# wceload.exe (stubs/host) and a 240x320 screen under Xvfb.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
dotnet build stubs/Servers >/dev/null
dotnet build stubs/PCApp >/dev/null
dotnet build src >/dev/null
mkdir -p /Windows
data=${NORNERO_SERVER_DATA:-/tmp/norne-serverdata}
[ -d "$data" ] || cp -r stubs/Servers/data "$data"
mono stubs/Servers/bin/Debug/net48/Servers.exe 8089 "$data" &
server=$!
trap 'kill $server' EXIT
cd src/bin/Debug/net48
PATH="$top/stubs/host:$PATH" MONO_IOMAP=all http_proxy=http://127.0.0.1:8089 \
  xvfb-run -a -s "-screen 0 240x320x24 -noreset" mono NorneRo.exe
