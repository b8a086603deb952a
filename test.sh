#!/bin/bash
# Builds every project and runs the tests under Mono and Xvfb; the last line reads "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Edsim.sln -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/Edsim.Tests/bin/Edsim.Tests.dll -noshadow -parallel none | tee tests/run.log
status=$?
summary=$(grep -E "Total: [0-9]+" tests/run.log | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$total" ] || { total=0; failed=0; errors=1; skipped=0; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ $status -eq 0 ] && [ $((failed + errors)) -eq 0 ] && [ "$total" -gt 0 ]
