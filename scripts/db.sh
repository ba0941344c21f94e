#!/bin/bash
# Starts MariaDB when it is not running and (re)creates the database "garlaza" with its user,
# loading every part's sql/*.sql, the parts in the order their tables depend on each other. Usage: scripts/db.sh [--keep]
# (--keep leaves an existing database as it is).
set -e
cd "$(dirname "$0")/.."
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
if [ "$1" = "--keep" ] && mariadb -e "USE garlaza" 2>/dev/null; then exit 0; fi
mariadb -e "DROP DATABASE IF EXISTS garlaza; CREATE DATABASE garlaza CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'garlaza'@'127.0.0.1' IDENTIFIED BY 'garlaza';
  CREATE USER IF NOT EXISTS 'garlaza'@'localhost' IDENTIFIED BY 'garlaza';
  GRANT ALL ON garlaza.* TO 'garlaza'@'127.0.0.1'; GRANT ALL ON garlaza.* TO 'garlaza'@'localhost';"
for f in GarlaZa.Security.Internal/sql/*.sql GarlaZa.Core.Web.Services/sql/*.sql GarlaZa.Core/sql/*.sql \
         GarlaZa.Security/sql/*.sql; do
    mariadb garlaza < "$f"
done
