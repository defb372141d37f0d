#!/usr/bin/env bash
# Installs what a new machine lacks, builds, and serves the example site at
# http://127.0.0.1:$PORT/Default.aspx (PORT defaults to 8080) until stopped.
# test.sh sources this file for the same steps.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")"
ROOT=$PWD
SITE=$ROOT/002_ControlToolkitExtendedWebExample/src
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-$((PORT + 1000))}
# The code's paths use backslashes.
export MONO_IOMAP=all

install() {
    local missing=() package
    for package in mono-complete mono-fastcgi-server4 nginx-light chromium curl; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
    if [ ! -d node_modules/jquery ] || [ ! -d node_modules/playwright-core ]; then
        npm install
    fi
}

build() {
    dotnet build "$SITE/ControlToolkitExtended.WebExample.csproj" -nologo -v q
}

# Serves the site in the background (Debian's xsp4 crashes on this Mono) and waits until it answers.
serve() {
    mkdir -p .run/tmp
    sed -e "s|@PORT@|$PORT|; s|@FASTCGI_PORT@|$FASTCGI_PORT|; s|@SITE@|$SITE|" nginx.conf > .run/nginx.conf
    fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > .run/fastcgi.log 2>&1 &
    FASTCGI_PID=$!
    nginx -p "$ROOT/.run/" -c "$ROOT/.run/nginx.conf"
    trap stop EXIT
    for _ in $(seq 120); do
        if curl -fs -o /dev/null "http://127.0.0.1:$PORT/Default.aspx"; then
            return 0
        fi
        sleep 1
    done
    echo "the site did not answer; see .run/fastcgi.log" >&2
    return 1
}

stop() {
    nginx -p "$ROOT/.run/" -c "$ROOT/.run/nginx.conf" -s stop 2>/dev/null || true
    kill "$FASTCGI_PID" 2>/dev/null || true
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
    install
    build
    serve
    echo "Serving http://127.0.0.1:$PORT/Default.aspx - Ctrl+C stops it."
    wait "$FASTCGI_PID"
fi
