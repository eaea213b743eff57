#!/bin/bash
# Builds everything, then runs the xunit tests under Mono and prints "N passed, N failed".
set -e
cd "$(dirname "$0")"
bash build.sh
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48"
cd tests/bin/Debug/net48
# The runner sits beside the tests, so Application.StartupPath is the tests' folder, as it is the exe's for the program.
cp -f "$RUNNER"/xunit.console.exe "$RUNNER"/xunit.console.exe.config "$RUNNER"/xunit.runner.*.dll .
set +e
out=$(mktemp)
MONO_IOMAP=all xvfb-run -a mono xunit.console.exe tests.dll -noshadow -parallel none 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
line=$(grep -E "Total: [0-9]+" "$out" | tail -1)
num() { echo "$line" | grep -oE "$1: [0-9]+" | grep -oE "[0-9]+" || echo 0; }
total=$(num Total); failed=$(num Failed); errors=$(num Errors); skipped=$(num Skipped)
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
