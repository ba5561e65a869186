#!/usr/bin/env bash
# Creates the database (if missing) and loads db/*.sql into each schema named.
# Usage: bash db/crear.sh HOST PORT DATABASE SCHEMA [SCHEMA ...]
set -euo pipefail
shopt -s nullglob
host=$1 port=$2 base=$3; shift 3
dir=$(cd "$(dirname "$0")" && pwd)
psql -q -h "$host" -p "$port" -U postgres -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$base'" | grep -q 1 \
  || psql -q -h "$host" -p "$port" -U postgres -d postgres -c "CREATE DATABASE \"$base\""
for esquema in "$@"; do
  psql -q -v ON_ERROR_STOP=1 -h "$host" -p "$port" -U postgres -d "$base" -c "CREATE SCHEMA IF NOT EXISTS \"$esquema\""
  for f in "$dir"/[0-9]*.sql; do
    PGOPTIONS="-c search_path=$esquema" psql -q -v ON_ERROR_STOP=1 -h "$host" -p "$port" -U postgres -d "$base" -f "$f"
  done
done
