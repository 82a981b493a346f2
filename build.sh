#!/usr/bin/env bash
# The project's starts (run as root, on Debian):
#   ./build.sh test      installs what is missing, builds everything, loads the database, starts the
#                        example site and runs all tests
#   ./build.sh site      the same up to the example site, which keeps running; prints its URL
#   ./build.sh talrelin  builds the TaldaNixCOM stand-in and the TalreLin example, and runs it
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
SITE=http://127.0.0.1:8080/
export LD_LIBRARY_PATH=$ROOT/stubs/TaldaNixCOM

# Installs each package that neither dpkg knows nor stands on the PATH as a command (npm may
# come with another nodejs).
install() {
  local missing=() package
  for package in "$@"; do
    dpkg -s "$package" >/dev/null 2>&1 || command -v "$package" >/dev/null || missing+=("$package")
  done
  if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    apt-get install -y -qq "${missing[@]}"
  fi
}

stand_in() {
  gcc -shared -fPIC -O2 -o stubs/TaldaNixCOM/libole32.so stubs/TaldaNixCOM/taldanix.c
}

database() {
  local version cluster
  read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
  pg_ctlcluster "$version" "$cluster" start >/dev/null 2>&1 || true  # fails when it already runs
  runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'iqforms'" | grep -q 1 ||
    runuser -u postgres -- psql -q -c "CREATE ROLE iqforms LOGIN PASSWORD 'iqforms'" -c "CREATE DATABASE iqforms OWNER iqforms"
  PGPASSWORD=iqforms PGOPTIONS='-c client_min_messages=warning' psql -q -h 127.0.0.1 -U iqforms -d iqforms \
    -v ON_ERROR_STOP=1 -f 002_IQFormsScripts/PCK_QUESTIONNAIRES.sql -f 002_IQFormsScripts/sample.sql
}

# The Mono FastCGI server hosts the example on 127.0.0.1:9000, nginx serves it on 127.0.0.1:8080.
site() {
  mkdir -p "$RUN"
  pkill -f fastcgi-mono-server4 || true
  [ ! -f "$RUN/nginx.pid" ] || kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/002_IQFormsScripts/example;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
  setsid nohup fastcgi-mono-server4 /applications=/:"$ROOT/002_IQFormsScripts/example" \
    /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 < /dev/null &
  sleep 1
  nginx -p "$RUN" -c "$RUN/nginx.conf"
  for _ in $(seq 60); do
    curl -sf -o /dev/null "${SITE}Default.aspx?mid=1" && break
    sleep 1
  done
  echo "The example site is up: ${SITE}Default.aspx?mid=1"
}

WEB=(mono-complete gcc npm postgresql nginx mono-fastcgi-server4)
case "${1:-}" in
  test)
    install "${WEB[@]}" chromium
    npm ci --no-audit --no-fund
    stand_in
    dotnet build IQForms.slnx -nologo
    database
    site
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
    node tests/questions.test.js "$SITE"
    ;;
  site)
    install "${WEB[@]}"
    npm ci --no-audit --no-fund
    dotnet build 002_IQFormsScripts/example/IQFormsScripts.Example.csproj -nologo
    database
    site
    ;;
  talrelin)
    install mono-complete gcc
    stand_in
    dotnet build 001_TalreLin/example/TalreLin.Example.csproj -nologo -v q
    mono 001_TalreLin/example/bin/Debug/net48/TalreLin.Example.exe
    ;;
  *)
    echo "usage: $0 test|site|talrelin" >&2
    exit 2
    ;;
esac
