#!/bin/sh
# Starts the PDM server stand-in: a PostgreSQL cluster of the postgres user, listening on
# 127.0.0.1 only, with the PDM database (schema.sql and seed.sql) loaded when it is new.
# Usage: start.sh [database] [--fresh]   (--fresh drops and reloads that database)
# PDM_PORT (5433) and PDM_DATA (/tmp/pdm-pg) set the port and the cluster's folder.
set -e
here=$(cd "$(dirname "$0")" && pwd)
db=${1:-pdm}
port=${PDM_PORT:-5433}
data=${PDM_DATA:-/tmp/pdm-pg}
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_pg() { su postgres -s /bin/sh -c "$*"; }
if [ ! -f "$data/PG_VERSION" ]; then
    mkdir -p "$data" && chown postgres "$data"
    as_pg "$bin/initdb -D $data -A trust -U postgres -E UTF8 --locale=C.UTF-8" >/dev/null
fi
if ! as_pg "$bin/pg_ctl -D $data status" >/dev/null 2>&1; then
    as_pg "$bin/pg_ctl -D $data -w -l $data/server.log -o \"-h 127.0.0.1 -p $port -k /tmp\" start" >/dev/null
fi
psql_() { psql -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
[ "$2" = "--fresh" ] && psql_ -c "drop database if exists $db" postgres
if [ -z "$(psql_ -tAc "select 1 from pg_database where datname = '$db'" postgres)" ]; then
    psql_ -c "create database $db" postgres
    psql_ -f "$here/schema.sql" "$db" >/dev/null
    psql_ -f "$here/seed.sql" "$db"
fi
echo "PDM server stand-in: 127.0.0.1:$port, database $db"
