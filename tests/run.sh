#!/usr/bin/env bash
# Builds everything, starts the stand-in, runs the tests under Mono; fails when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
bash build.sh
source stubs/site.sh
start_site
trap stop_site EXIT
cd out/tests && MONO_IOMAP=all mono xunit.console.exe Tests.dll -noshadow -parallel none
