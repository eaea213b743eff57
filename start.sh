#!/bin/bash
# Starts the stand-in server and the program under Mono, from the exe's folder
# (with Xvfb where there is no display).
set -e
cd "$(dirname "$0")"
[ -f 鹊桥采集/bin/Debug/net48/鹊桥采集.exe ] || bash build.sh
bash stubs/server/start.sh
cd 鹊桥采集/bin/Debug/net48
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then exec mono 鹊桥采集.exe; else exec xvfb-run -a -s "-screen 0 1280x900x24" mono 鹊桥采集.exe; fi
