#!/bin/bash
# Stand-in: stops the stand-in server started by start.sh.
cd "$(dirname "$0")"
if [ -f /tmp/stub-server.pid ]; then
  kill "$(cat /tmp/stub-server.pid)" 2>/dev/null
  rm -f /tmp/stub-server.pid
fi
exit 0
