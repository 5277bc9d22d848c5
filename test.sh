#!/usr/bin/env bash
# Builds BatteryView, the stand-ins, the example and the tests, then runs the tests under mono (and Xvfb when
# there is no display). Exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo tests/Tests.csproj
dotnet build -v q -nologo examples/LibraryExample/LibraryExample.csproj
mkdir -p stubs/pty/bin
gcc -shared -fPIC -O2 -o stubs/pty/bin/ioctl_shim.so stubs/pty/ioctl_shim.c -ldl

run=(env MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/pty/bin/ioctl_shim.so"
     mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
     tests/bin/Debug/net48/Tests.dll -noshadow "$@")
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a "${run[@]}")
log=$(mktemp)
trap 'rm -f "$log"' EXIT
set +e
"${run[@]}" 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
# The runner's summary as one plain line: passed, failed (errors included), skipped.
read -r total errors failed skipped < <(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" | tail -n 1)
echo "xunit: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit "$status"
