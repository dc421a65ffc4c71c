#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, with Xvfb for Windows Forms.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/user32/bin
gcc -shared -fPIC -O2 -Wall -o stubs/user32/bin/libuser32.so stubs/user32/user32.c -lX11
mkdir -p stubs/xpsrender/bin
x86_64-w64-mingw32-gcc -shared -O2 -Wall -o stubs/xpsrender/bin/xpsrender.dll stubs/xpsrender/xpsrender.c
dotnet build ProxyNet.slnx -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -noshadow | tee /tmp/test-output.txt
status=${PIPESTATUS[0]}
set -e
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' /tmp/test-output.txt |
    awk '{ print "Tests: " ($1 - $2 - $3) " passed, " ($2 + $3) " failed" }'
exit "$status"
