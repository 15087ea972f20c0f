#!/usr/bin/env bash
# Starts the built program with the given switches, e.g.
#   ./start.sh -printer Archive_PDF -pdffile tests/data/three-pages.pdf
here=$(cd "$(dirname "$0")" && pwd)
export DISPLAY=:99 MONO_IOMAP=all
exec mono "$here/src/AcroPdfEventBridge/bin/Debug/net48/AcroPdfEventBridge.exe" "$@"
