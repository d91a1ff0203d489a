#!/usr/bin/env bash
# Builds and starts the four sites, or stops them: scripts/sites.sh start|stop
set -eu
cd "$(dirname "$0")/.."
stop() {
  for run in /tmp/security-sites/*/; do
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  done
  rm -rf /tmp/security-sites
}
case "${1:-}" in
  start)
    stop
    dotnet build Security.sln
    bash scripts/serve.sh IxvoTec 8081
    bash scripts/serve.sh WebAppClaimBased 8082
    bash scripts/serve.sh AldaDor 8083
    bash scripts/serve.sh SimpleWCFService 8084
    ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
