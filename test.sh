#!/bin/sh
# Builds everything and runs the tests against a fresh PDM server stand-in database, under Xvfb.
set -e
cd "$(dirname "$0")"
stubs/pdm/start.sh pdm_test --fresh
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    if [ ! -e /tmp/.X99-lock ]; then
        Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
        sleep 2
    fi
fi
dotnet test tests --logger "console;verbosity=normal"
