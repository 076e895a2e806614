#!/usr/bin/env bash
# Builds everything, starts the stand-in, runs the tests under Mono; fails when a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
bash build.sh
source stubs/site.sh
start_site
trap stop_site EXIT
cd out/tests
status=0
MONO_IOMAP=all mono xunit.console.exe Tests.dll -noshadow -parallel none | tee ../tests.log || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' ../tests.log | tail -1)
total=$(echo "$summary" | sed 's/Total: \([0-9]*\).*/\1/'); failed=$(echo "$summary" | sed 's/.*Failed: //')
errors=$(echo "$summary" | sed 's/.*Errors: \([0-9]*\),.*/\1/')
echo "$((${total:-0} - ${failed:-0} - ${errors:-0})) passed, $((${failed:-0} + ${errors:-0})) failed"
[ -n "$summary" ] || status=1
exit $status
