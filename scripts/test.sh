#!/usr/bin/env bash
# Builds everything and runs the tests, starting PostgreSQL first.
set -e
cd "$(dirname "$0")/.."
scripts/postgres.sh
dotnet test Requests.sln
