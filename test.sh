#!/usr/bin/env bash
# Starts everything the tests need (./start.sh), then runs them: they open the running site.
set -euo pipefail
cd "$(dirname "$0")"
./start.sh
dotnet test tests/BackOffice.Tests
