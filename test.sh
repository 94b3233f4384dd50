#!/bin/sh
# Builds everything and runs the tests against a fresh PDM server stand-in database, under Xvfb.
set -e
cd "$(dirname "$0")"
stubs/pdm/start.sh pdm_test --fresh
if [ -z "$DISPLAY" ]; then
    # Xvfb picks a free display itself and writes its number to fd 3.
    number=$(mktemp)
    Xvfb -displayfd 3 -screen 0 1280x1024x24 3>"$number" >/dev/null 2>&1 &
    trap "kill $! 2>/dev/null; rm -f $number" EXIT
    for i in $(seq 50); do [ -s "$number" ] && break; sleep 0.2; done
    export DISPLAY=:$(cat "$number")
fi
dotnet test tests --logger "console;verbosity=normal"
