#!/bin/bash
# Stand-in: starts the stand-in server (stubs/server) in the background and waits until it answers.
set -e
cd "$(dirname "$0")"
# Host names that the first commit fixes reach this machine.
for h in www.xuandan.com api.xuandan.com v2.api.haodanku.com img.haodanku.com hot.selhot.example api.t.sina.com.cn www.dwz.cn; do
  grep -qE "[[:space:]]$h([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
EXE=bin/Debug/net48/server.exe
[ -f "$EXE" ] || dotnet build server.csproj -nologo -v q
if [ -f /tmp/stub-server.pid ] && kill -0 "$(cat /tmp/stub-server.pid)" 2>/dev/null; then exit 0; fi
# Each start begins with an empty store (data/ beside the exe).
rm -rf bin/Debug/net48/data
nohup mono "$EXE" > /tmp/stub-server.log 2>&1 &
echo $! > /tmp/stub-server.pid
for i in $(seq 1 60); do
  if curl -s -o /dev/null http://127.0.0.1:80/; then echo "stand-in server up (pid $(cat /tmp/stub-server.pid))"; exit 0; fi
  sleep 0.5
done
echo "stand-in server did not start, see /tmp/stub-server.log" >&2
exit 1
