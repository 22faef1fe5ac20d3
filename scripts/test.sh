#!/usr/bin/env bash
# Builds the solution and runs the tests; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
rm -rf tests/TestResults
bash scripts/start.sh
dotnet test tests/Niis.Tests.csproj --logger "trx;LogFileName=results.trx" "$@"
rc=$?
trx=tests/TestResults/results.trx
if [ -f "$trx" ]; then
  passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -1 | grep -o '[0-9]*')
  failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -1 | grep -o '[0-9]*')
  echo "${passed:-0} passed, ${failed:-0} failed"
else
  echo "0 passed, 1 failed"
  rc=1
fi
exit $rc
