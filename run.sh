#!/usr/bin/env bash
# Builds and serves the monthly stock count page on Mono's ASP.NET (fastcgi-mono-server4) behind nginx, with MariaDB.
#   ./run.sh start   serves http://127.0.0.1:8080/ until stopped (Ctrl-C)
#   ./run.sh test    the same on a freshly made database loaded with tests/data.sql, runs the tests, stops
# Both stop MariaDB at the end when they started it.
set -euo pipefail
cd "$(dirname "$0")"
web=$(pwd)/src/Web

install() {
    local missing=""
    for package in mono-fastcgi-server4 nginx-light mariadb-server; do
        dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
    done
    if [ -n "$missing" ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
    fi
}

database() {
    if ! mysqladmin -u root status >/dev/null 2>&1; then
        service mariadb start
        started_mariadb=1
    fi
    if [ "${1:-}" = fresh ]; then
        mysql -u root -e "DROP DATABASE IF EXISTS pos"
    fi
    mysql -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS pos CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'pos'@'127.0.0.1' IDENTIFIED BY 'pos';
CREATE USER IF NOT EXISTS 'pos'@'localhost' IDENTIFIED BY 'pos';
GRANT ALL ON pos.* TO 'pos'@'127.0.0.1';
GRANT ALL ON pos.* TO 'pos'@'localhost';
SQL
    mysql -u root pos < "$web/App_Data/schema.sql"
}

serve() {
    dotnet build "$web/Web.csproj" -nologo -v q
    run=$(mktemp -d)
    cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $web;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9000 > "$run/mono.log" 2>&1 &
    mono=$!
    nginx -c "$run/nginx.conf" -g "daemon off;" &
    nginx=$!
    trap 'kill $mono $nginx 2>/dev/null; wait; rm -rf "$run"; [ -z "${started_mariadb:-}" ] || service mariadb stop' EXIT
    for i in $(seq 120); do
        curl -sf "http://127.0.0.1:8080/Inventory/DataXML/MonthlyStockDataXML.aspx?langId=1" >/dev/null && return
        sleep 1
    done
    cat "$run/mono.log" "$run/nginx-error.log"
    echo "the site did not answer" >&2
    exit 1
}

case "${1:-}" in
    start)
        install
        database
        serve
        echo "Serving http://127.0.0.1:8080/Inventory/DataXML/MonthlyStockDataXML.aspx; Ctrl-C stops it."
        wait
        ;;
    test)
        install
        database fresh
        mysql -u root pos < tests/data.sql
        serve
        dotnet test tests -nologo
        ;;
    *)
        echo "usage: $0 start|test" >&2
        exit 2
        ;;
esac
