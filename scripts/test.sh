#!/bin/bash
# Builds everything and runs all tests: starts MariaDB when it is not running and loads a fresh
# database "garlaza" from every folder's sql/.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
scripts/db.sh
dotnet build Security.slnx -v q -nologo
# The installer's Windows Forms steps need a display.
Xvfb :99 -nolisten tcp >/dev/null 2>&1 & XVFB=$!
trap 'kill $XVFB' EXIT
export DISPLAY=:99
dotnet test tests/Tests.csproj --no-build -nologo
