#!/usr/bin/env bash
# Builds the solution and starts everything the program needs (scripts/svc/*, in order).
set -euo pipefail
cd "$(dirname "$0")/.."
[ "${1:-}" = "--no-build" ] || dotnet build Niis.sln -nologo -v:q
for s in scripts/svc/*.sh; do [ -e "$s" ] && bash "$s" start; done
echo "started"
