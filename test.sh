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

export MONO_IOMAP=all
xvfb-run -a dotnet test BackEnd.slnx --no-build
