#!/usr/bin/env bash
# Builds LightPenIII, ObdaNor, the stand-in (stubs/) and the tests, then runs the tests under Mono
# on a virtual display with the stand-in attached. Ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
bash install-deps.sh
make -s -C stubs
dotnet build tests/ObdaNor.Tests/ObdaNor.Tests.csproj -c Release -nologo -v quiet -clp:ErrorsOnly
out=tests/ObdaNor.Tests/bin/Release/net48
cp stubs/libwin32stub.so stubs/ObdaNor.exe.config "$out/"
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
set +e
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" "$out/ObdaNor.Tests.dll" -parallel none -noshadow | tee "$out/result.txt"
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$out/result.txt" | tail -1)
total=$(echo "$summary" | sed 's/Total: \([0-9]*\).*/\1/')
failed=$(echo "$summary" | sed 's/.*Failed: \([0-9]*\).*/\1/')
skipped=$(echo "$summary" | sed 's/.*Skipped: \([0-9]*\).*/\1/')
echo "$((${total:-0} - ${failed:-0} - ${skipped:-0})) passed, ${failed:-0} failed"
exit $rc
