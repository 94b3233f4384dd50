#!/bin/sh
# Starts the PDM server stand-in and the CAD host stand-in, which reads one command a line.
set -e
cd "$(dirname "$0")"
stubs/pdm/start.sh pdm >&2
dotnet build stubs/Host -v q -nologo >&2
cd stubs/Host/bin/Debug/net48
exec mono CreoHost.exe
