#!/usr/bin/env bash
# Builds, starts the replacement feed (stubs/DataFeed) on the sample trades and runs the start example.
set -euo pipefail
cd "$(dirname "$0")/.."
export EVRALOR_FEED_HOST=127.0.0.1
dotnet build EvraLor.sln -v quiet -nologo
mono stubs/DataFeed/bin/Debug/net48/DataFeed.exe stubs/DataFeed/sample-trades.csv &
feed=$!
trap 'kill $feed' EXIT
sleep 1
mono examples/Start/bin/Debug/net48/Start.exe ES
