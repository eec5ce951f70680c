#!/usr/bin/env bash
# Builds the example, starts the licence service stand-in, runs the example with the arguments
# given, e.g. `bash example/run.sh Syntex alice@example.com list.csv`, then stops the stand-in.
set -euo pipefail
top="$(cd "$(dirname "$0")/.." && pwd)"
for project in example stubs/LicenseService; do
  dotnet build "$top/$project" -nologo -v quiet -clp:ErrorsOnly
done
log="$(mktemp)"
mono "$top/stubs/LicenseService/bin/Debug/net48/LicenseService.exe" >"$log" 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null; cat "$log"; rm -f "$log"' EXIT
for _ in $(seq 100); do
  grep -q listening "$log" && break
  sleep 0.1
done
grep -q listening "$log" || { echo "The licence service stand-in did not start." >&2; exit 1; }
mono "$top/example/bin/Debug/net48/Example.exe" "$@"
