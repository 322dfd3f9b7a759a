#!/usr/bin/env bash
# Starts the web client on 127.0.0.1: installs what is missing (install.sh), builds, prepares the data
# folder when it is missing, then starts the SMTP stand-in, fastcgi-mono-server4 and nginx.
#   ./start.sh        start (stops an earlier start with the same data folder first)
#   ./start.sh stop   stop what a start with the same data folder started (pid files in <data>/run)
# Variables: PRIVEREN_DATA (data folder, default ./data), PRIVEREN_HTTP_PORT (8080), PRIVEREN_FCGI_PORT
# (9000), PRIVEREN_SMTP_PORT (2525); PRIVEREN_NO_BUILD=1 skips install and build (the page tests set it).
# They are exported, so Web.config's %PRIVEREN_...% values resolve in the fastcgi process.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
export PRIVEREN_DATA=$(realpath -m "${PRIVEREN_DATA:-$root/data}")
export PRIVEREN_HTTP_PORT=${PRIVEREN_HTTP_PORT:-8080}
export PRIVEREN_FCGI_PORT=${PRIVEREN_FCGI_PORT:-9000}
export PRIVEREN_SMTP_PORT=${PRIVEREN_SMTP_PORT:-2525}
run=$PRIVEREN_DATA/run
url=http://127.0.0.1:$PRIVEREN_HTTP_PORT/

stop() {
  local name pid n
  for name in nginx fastcgi smtp; do
    [ -f "$run/$name.pid" ] || continue
    pid=$(cat "$run/$name.pid")
    if kill "$pid" 2>/dev/null; then
      for n in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      kill -9 "$pid" 2>/dev/null || true
    fi
    rm -f "$run/$name.pid"
  done
}

if [ "${1:-}" = stop ]; then
  stop
  echo "Stopped ($PRIVEREN_DATA)."
  exit 0
fi

if [ "${PRIVEREN_NO_BUILD:-}" != 1 ]; then
  ./install.sh
  dotnet build Priveren.slnx -nologo -v q -clp:ErrorsOnly
fi
stop

# The data folder: mail root with the sample domain, contacts database, log file, run-time files.
mkdir -p "$run" "$PRIVEREN_DATA/home" "$PRIVEREN_DATA/tmp"
[ -d "$PRIVEREN_DATA/mail" ] || stubs/IMailAPI_NET/sample/lay.sh "$PRIVEREN_DATA/mail"
[ -f "$PRIVEREN_DATA/contacts.db" ] || sqlite3 "$PRIVEREN_DATA/contacts.db" < Priveren.Web/Mail/Contacts/contacts.sql
touch "$PRIVEREN_DATA/priveren.log"
# The spell checker's dictionary folder (Web.config DictionaryFolder "dic").
[ -e src/dic ] || ln -sfn /usr/share/hunspell src/dic

setsid mono stubs/IMailAPI_NET/SmtpListener/bin/Debug/net48/SmtpListener.exe \
  "$PRIVEREN_DATA/mail" "$PRIVEREN_SMTP_PORT" example.com </dev/null >"$run/smtp.log" 2>&1 &
echo $! >"$run/smtp.pid"

# Mono's ASP.NET keeps its compiled pages under TMPDIR and per-user files under HOME.
HOME=$PRIVEREN_DATA/home TMPDIR=$PRIVEREN_DATA/tmp setsid fastcgi-mono-server4 \
  --socket="tcp:127.0.0.1:$PRIVEREN_FCGI_PORT" --applications="/:$root/src" </dev/null >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"

user=""
[ "$(id -u)" = 0 ] && user="user $(id -un) $(id -gn);"
fcgi="include /etc/nginx/fastcgi_params;
      fastcgi_param HTTP_HOST \$http_host;
      fastcgi_param SERVER_NAME \$host;
      fastcgi_param PATH_INFO \"\";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$PRIVEREN_FCGI_PORT;"
cat >"$run/nginx.conf" <<EOF
$user
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  default_type application/octet-stream;
  access_log $run/nginx-access.log;
  client_max_body_size 20m;
  client_body_temp_path $run/nginx-body;
  fastcgi_temp_path $run/nginx-fastcgi;
  proxy_temp_path $run/nginx-proxy;
  uwsgi_temp_path $run/nginx-uwsgi;
  scgi_temp_path $run/nginx-scgi;
  server {
    listen 127.0.0.1:$PRIVEREN_HTTP_PORT;
    server_name localhost;
    root $root/src;
    index default.aspx;
    error_page 404 /FileNotFound.aspx;
    location ~ ^/stubs/(.+\.js)\$ { alias $root/stubs/\$1; }
    location ^~ /javascript/ { alias /usr/share/javascript/; }
    location ~ \.(aspx|ascx|asmx|ashx|asax|axd|config|cs|csproj)\$ { $fcgi }
    location ~ ^/(bin|obj)/ { $fcgi }
  }
}
EOF
nginx -p "$run" -e "$run/nginx-error.log" -c "$run/nginx.conf" </dev/null >/dev/null 2>&1 || { echo "nginx did not start; see $run/nginx-error.log" >&2; stop; exit 1; }

for n in $(seq 180); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "${url}Login.aspx" || true)
  [ "$code" = 200 ] && break
  for name in smtp fastcgi; do
    if ! kill -0 "$(cat "$run/$name.pid")" 2>/dev/null; then
      echo "$name did not start:" >&2; tail -n 20 "$run/$name.log" >&2; stop; exit 1
    fi
  done
  sleep 1
done
if [ "$code" != 200 ]; then
  echo "The site did not answer at ${url}Login.aspx (HTTP $code); see $run/." >&2; stop; exit 1
fi
echo "Web client: $url"
echo "Sample account: demo / demo (demo@example.com)"
echo "Stop: ./start.sh stop   (data folder: $PRIVEREN_DATA)"
