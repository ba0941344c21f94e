#!/bin/bash
# Builds everything and runs all tests: starts MariaDB when it is not running and loads a fresh
# database "garlaza" from every folder's sql/.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
scripts/db.sh
dotnet build Security.slnx -v q -nologo
dotnet test tests/Tests.csproj --no-build -nologo
