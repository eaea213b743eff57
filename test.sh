#!/bin/bash
# Builds everything, then runs the xunit tests under Mono and prints "N passed, N failed".
set -e
cd "$(dirname "$0")"
bash build.sh
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/bin/Debug/net48
set +e
MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests.dll -noshadow -parallel none 2>&1 | tee /tmp/xunit.out
rc=${PIPESTATUS[0]}
line=$(grep -E "Total: [0-9]+" /tmp/xunit.out | tail -1)
num() { echo "$line" | grep -oE "$1: [0-9]+" | grep -oE "[0-9]+" || echo 0; }
total=$(num Total); failed=$(num Failed); errors=$(num Errors); skipped=$(num Skipped)
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
