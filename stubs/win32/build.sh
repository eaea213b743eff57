#!/bin/bash
# Builds the desktop stand-in (win32.c) into libwin32.so beside the exe and beside the tests.
set -e
cd "$(dirname "$0")"
for d in ../../鹊桥采集/bin/Debug/net48 ../../tests/bin/Debug/net48; do
  mkdir -p "$d" && gcc -shared -fPIC -O2 -o "$d/libwin32.so" win32.c -ldl -lX11 -lpthread
done
