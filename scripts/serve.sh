#!/usr/bin/env bash
# Serves one site folder on 127.0.0.1:PORT: fastcgi-mono-server4 on PORT+1000 behind nginx.
# Usage: scripts/serve.sh SITE_FOLDER PORT. Logs and pids go to /tmp/security-sites/PORT.
set -eu
site=$(cd "$1" && pwd)
port=$2
run=/tmp/security-sites/$port
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run; proxy_temp_path $run; fastcgi_temp_path $run; uwsgi_temp_path $run; scgi_temp_path $run;
  large_client_header_buffers 4 32k;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_buffer_size 32k;
      fastcgi_buffers 8 32k;
      fastcgi_pass 127.0.0.1:$((port + 1000));
    }
  }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1000)) \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
