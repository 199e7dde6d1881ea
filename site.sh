#!/bin/bash
# ./site.sh start : installs what is missing, builds, starts the database, Xvfb, the SMTP sink,
#                   fastcgi-mono-server4 and nginx, and prints the address to open.
# ./site.sh test  : the same on a fresh database, then runs tests/ and stops what it started.
# ./site.sh stop  : stops what start started.
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/.run
PORT=8080
export PGPASSWORD=alarmreg

install() {
    local pkgs="curl mono-complete mono-fastcgi-server4 nginx-light xvfb python3-aiosmtpd postgresql poppler-utils fonts-dejavu-core"
    if ! dpkg -s $pkgs >/dev/null 2>&1; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y $pkgs
    fi
}

database() {
    pg_ctlcluster 15 main start >/dev/null 2>&1 || true
    until pg_isready -q -h 127.0.0.1; do sleep 1; done
    if [ "$1" = fresh ]; then su postgres -c "psql -q -c 'DROP DATABASE IF EXISTS alarmreg'"; fi
    su postgres -c "psql -q -tc \"SELECT 1 FROM pg_roles WHERE rolname = 'alarmreg'\"" | grep -q 1 ||
        su postgres -c "psql -q -c \"CREATE ROLE alarmreg LOGIN PASSWORD 'alarmreg'\""
    if ! su postgres -c "psql -q -tc \"SELECT 1 FROM pg_database WHERE datname = 'alarmreg'\"" | grep -q 1; then
        su postgres -c "psql -q -c 'CREATE DATABASE alarmreg OWNER alarmreg'"
        cat stubs/sqlserver.sql src/App_Data/schema.sql | psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U alarmreg alarmreg
    fi
}

start() {
    install
    dotnet build src/project2016.csproj
    database "$1"
    stop
    mkdir -p "$RUN"
    Xvfb :99 >/dev/null 2>&1 & echo $! > "$RUN/xvfb.pid"
    PYTHONUNBUFFERED=1 /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 > "$RUN/mail.log" 2>&1 & echo $! > "$RUN/smtp.pid"
    DISPLAY=:99 fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 > "$RUN/mono.log" 2>&1 &
    echo $! > "$RUN/mono.pid"
    cat > "$RUN/nginx.conf" <<EOF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        index Default.aspx;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
    nginx -c "$RUN/nginx.conf"
    # the first request compiles the pages
    for i in $(seq 1 180); do
        if curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/Default.aspx" | grep -q 302; then break; fi
        sleep 1
    done
    echo "The site is at http://127.0.0.1:$PORT/"
}

stop() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    for p in mono smtp xvfb; do
        if [ -f "$RUN/$p.pid" ]; then
            kill "$(cat "$RUN/$p.pid")" 2>/dev/null && tail --pid="$(cat "$RUN/$p.pid")" -f /dev/null || true
        fi
        rm -f "$RUN/$p.pid"
    done
    return 0
}

case "$1" in
    start) start ;;
    stop) stop ;;
    test)
        start fresh
        trap stop EXIT
        SITE_URL="http://127.0.0.1:$PORT/" MAIL_LOG="$RUN/mail.log" dotnet test tests/tests.csproj
        ;;
    *) echo "usage: ./site.sh start|test|stop"; exit 2 ;;
esac
