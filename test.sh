#!/usr/bin/env bash
# Builds the solution, starts the stand-ins from stubs/ that the tests need, runs every test
# under Mono with MONO_IOMAP=all in an X display, and stops the stand-ins again.
set -u
cd "$(dirname "$0")"
dotnet build BackEnd.slnx || exit 1

pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null' EXIT
wait_port() {
    for _ in $(seq 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "stand-in on port $1 did not start" >&2
    exit 1
}

# Stand-ins (stubs/), one block each.

# Amazon S3 service (moto) on port 8081; the connector reaches it through http_proxy (set below).
python3 stubs/moto_s3.py 8081 & pids+=($!); wait_port 8081

# SMTP server for the Amazon web-URL dialog; messages land in /tmp/backend-smtp.
python3 stubs/smtp_server.py 2525 /tmp/backend-smtp & pids+=($!); wait_port 2525

# Brasavex service for GartaZo: REST on port 80, https upload node on 443 (its certificate, made
# in /tmp/brasavex_stub, is trusted for Mono); test account test-app-key/TestApp/testuser/testpass.
python3 stubs/brasavex_server.py /tmp/brasavex_stub & pids+=($!); wait_port 80; wait_port 443
cert-sync --quiet --user /tmp/brasavex_stub/cert.pem >/dev/null

# BRIVIVEL SOAP service and its download links; each test fills its account in /tmp/backend-brivivel.
python3 stubs/brivivel_server.py 8082 /tmp/backend-brivivel & pids+=($!); wait_port 8082

export MONO_IOMAP=all
export http_proxy=http://127.0.0.1:8081
xvfb-run -a dotnet test BackEnd.slnx --no-build
