#!/usr/bin/env bash
# Builds the solution and runs every test assembly under Mono.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build RalreLin.sln -nologo -v:q || exit 1
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
log=$(mktemp)
for t in tests/*/; do
  name=$(basename "$t")
  dll="$t/bin/Debug/net48/$name.dll"
  [ -f "$dll" ] || continue
  MONO_IOMAP=all mono "$runner" "$dll" -noshadow -parallel none | tee -a "$log" || status=1
done
awk '/Total: [0-9]+, Errors/ {gsub(",", ""); t += $3; f += $5 + $7}
     END {printf "%d passed, %d failed\n", t - f, f}' "$log"
exit $status
