#!/bin/bash
# Builds common.dll, the program, its stand-ins and the tests.
set -e
cd "$(dirname "$0")"
dotnet build tests/tests.csproj -nologo -v q
for p in stubs/*/*.csproj; do
  [ -f "$p" ] && dotnet build "$p" -nologo -v q
done
if [ -f stubs/win32/build.sh ]; then bash stubs/win32/build.sh; fi
exit 0
