#!/bin/bash
# Starts the program: MariaDB (creating the database "garlaza" and loading every folder's sql/ when
# it does not exist yet), builds the solution into site/bin, then serves site/ with
# fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080/ (scripts/nginx.conf); the admin site
# is http://127.0.0.1:8080/Torletia/Admin/. Ctrl-C stops both servers.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
scripts/db.sh --keep
dotnet build Security.slnx -v q -nologo
mkdir -p .run/tmp
fastcgi-mono-server4 --applications=/:"$PWD/site" --socket=tcp:127.0.0.1:9000 &
trap 'kill $! 2>/dev/null' EXIT
echo "Serving http://127.0.0.1:8080/Torletia/Admin/ (Ctrl-C stops)"
nginx -p "$PWD/" -c scripts/nginx.conf -e .run/error.log
