#!/usr/bin/env bash
# Installs what the parts need to build and run, and the demo signing certificates of the two STSs.
set -eu
cd "$(dirname "$0")/.."
missing=""
for p in mono-complete mono-fastcgi-server4 nginx-light; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
for pfx in certs/*.pfx; do
  subject="CN=$(basename "$pfx" .pfx)"
  certmgr -list -c -m My | grep -q "$subject" || certmgr -add -c -m -p "" My "$pfx"
done
