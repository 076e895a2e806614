#!/usr/bin/env bash
# Runs the example against the stand-in: bash example/run.sh [AV] (after bash build.sh)
set -euo pipefail
cd "$(dirname "$0")/.."
source stubs/site.sh
start_site
trap stop_site EXIT
cd out/example && MONO_IOMAP=all mono Example.exe "${1:-10001}"
