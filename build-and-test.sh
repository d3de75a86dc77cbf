#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (dotnet test runs a net48 test project with it).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Report.sln
dotnet test tests/ReportTests/ReportTests.csproj --no-build 2>&1 | tee /tmp/report-tests.log
# The runner's summary, as one plain line.
grep -E "Failed: +[0-9]+, Passed: +[0-9]+" /tmp/report-tests.log | tail -1 | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/'
