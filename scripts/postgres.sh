#!/usr/bin/env bash
# Installs PostgreSQL where it is missing, starts it, and creates the database that the tests and the example use.
set -euo pipefail
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'xadapter'\"" | grep -q 1 || su postgres -c "createdb xadapter"
