#!/usr/bin/env bash
# Installs PostgreSQL where it is missing, starts it, and creates the database that the tests and the example use.
set -euo pipefail
if ! compgen -G "/etc/postgresql/*/main" >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /etc/postgresql | sort -n | tail -1)
pg_isready -q || pg_ctlcluster "$version" main start
for _ in $(seq 30); do pg_isready -q && break; sleep 1; done
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'xadapter'\"" | grep -q 1 || su postgres -c "createdb xadapter"
