#!/usr/bin/env bash
# Builds everything, starts the four sites, runs every test, and stops the sites again.
set -eu
cd "$(dirname "$0")/.."
trap 'bash scripts/sites.sh stop' EXIT
bash scripts/sites.sh start
for port in 8081 8082 8083 8084; do
  for _ in $(seq 60); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:$port/)" != 502 ] && break
    sleep 1
  done
done
dotnet test Security.sln --no-build
