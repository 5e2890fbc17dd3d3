#!/usr/bin/env bash
# Builds src/, stubs/ and tests/, then runs the tests under Mono (WinForms dialogs under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TELTAFEN.slnx -nologo -v q
out=$(mktemp)
status=0
MONO_IOMAP=all xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/TELTAFEN.Tests/bin/Debug/net48/TELTAFEN.Tests.dll -noshadow 2>&1 | tee "$out" || status=$?
summary=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$out" | tail -n 1 || true)
rm -f "$out"
[ -n "$summary" ] || { echo "no test summary"; exit 1; }
set -- $(echo "$summary" | grep -oE '[0-9]+')
total=$1 errors=$2 failed=$3
echo "tests: $((total - errors - failed)) passed, $((errors + failed)) failed"
exit "$status"
