#!/usr/bin/env bash
# Installs what is missing, builds everything and runs the tests under Mono.
# Prints "N passed, N failed" as its last line; exits non-zero when a test fails or none ran.
set -uo pipefail
cd "$(dirname "$0")"
./install.sh || exit 1
dotnet build Priveren.slnx -nologo -v q -clp:ErrorsOnly || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mktemp)
mono "$runner" tests/Priveren.Web.Tests/bin/Debug/net48/Priveren.Web.Tests.dll -noshadow -parallel none 2>&1 | tee "$out"
line=$(grep -E 'Total: [0-9]+' "$out" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line"); failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
rm -f "$out"
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} ))
passed=$(( total - failed - ${skipped:-0} ))
echo "$passed passed, $failed failed"
[ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
