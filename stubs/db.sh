#!/usr/bin/env bash
# Stand-in for the Smart database: a local PostgreSQL server (Debian's packages), reached by the
# program through Npgsql (the EF context) and through unixODBC with Debian's PostgreSQL ODBC driver.
# Installs what is missing, starts the cluster "smart" on 127.0.0.1:5433, creates the database
# smart (user smart, password smart) and loads stubs/smart.sql. Safe to run twice.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=5433

if [ "$(dpkg-query -W -f='${Status}\n' postgresql odbc-postgresql libodbc2 2>/dev/null | grep -c 'install ok installed')" != 3 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql odbc-postgresql libodbc2 >/dev/null
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
if ! pg_lsclusters -h | awk '{print $2}' | grep -qx smart; then
  pg_createcluster "$version" smart --port "$port" --encoding UTF8 --locale C.UTF-8 -- --auth-local=peer --auth-host=scram-sha-256 >/dev/null
fi
sed -i "s/^#\?listen_addresses.*/listen_addresses = '127.0.0.1'/" "/etc/postgresql/$version/smart/postgresql.conf"
pg_lsclusters -h | awk '$2 == "smart" {print $4}' | grep -q online || pg_ctlcluster "$version" smart start

psql_pg() { su postgres -c "psql -p $port -v ON_ERROR_STOP=1 -qAt $*"; }
[ "$(psql_pg "-c \"SELECT 1 FROM pg_roles WHERE rolname = 'smart'\"")" = 1 ] ||
  psql_pg "-c \"CREATE ROLE smart LOGIN PASSWORD 'smart'\""
[ "$(psql_pg "-c \"SELECT 1 FROM pg_database WHERE datname = 'smart'\"")" = 1 ] ||
  psql_pg "-c \"CREATE DATABASE smart OWNER smart\""
PGPASSWORD=smart PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -p "$port" -U smart -d smart -v ON_ERROR_STOP=1 -q -f "$here/smart.sql"
