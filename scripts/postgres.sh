#!/usr/bin/env bash
# Starts the local PostgreSQL cluster when it is not running, and gives user postgres the password
# that the settings name.
set -e
ver=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$ver" main status >/dev/null 2>&1 || pg_ctlcluster "$ver" main start
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\""
