#!/usr/bin/env bash
# (Re)creates the catalogs of the SQL Server stand-in in PostgreSQL database "enterprise": the
# tsql compatibility schema, the app catalog CydeRex (app.sql over store.sql, as a store install's
# app database is its store database, then the settings of a default install) and the warehouse
# CydeRexDw. With --store NAME ... it (re)creates only those store catalogs from store.sql.
set -e
DB="$(cd "$(dirname "$0")" && pwd)"
psql_() { PGOPTIONS="-c search_path=$1,tsql -c client_min_messages=warning" psql -h 127.0.0.1 -p 54320 -U postgres -d enterprise -q -v ON_ERROR_STOP=1 "${@:2}"; }
schema() { psql_ public -c "drop schema if exists $1 cascade; create schema $1;"; }
# a procedure resolves names in its own catalog, as on SQL Server
pin() { psql_ public -c "do \$\$ declare f regprocedure; begin for f in select p.oid from pg_proc p where p.pronamespace = '$1'::regnamespace loop execute format('alter function %s set search_path = $1, tsql', f); end loop; end \$\$"; }
if [ "$1" = "--store" ]; then
  shift
  for s in "$@"; do s=$(echo "$s" | tr 'A-Z' 'a-z'); schema "$s"; psql_ "$s" -f "$DB/store.sql"; pin "$s"; done
  exit 0
fi
psql_ public -c "drop schema if exists tsql cascade" -f "$DB/tsql.sql"
schema cyderex; psql_ cyderex -f "$DB/store.sql" -f "$DB/app.sql" -f "$DB/settings.sql"; pin cyderex
schema cyderexdw; psql_ cyderexdw -f "$DB/dw.sql"; pin cyderexdw
