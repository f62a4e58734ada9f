#!/usr/bin/env bash
# Builds both parts, the stand-ins, the tests and the example, then runs the tests under Mono.
# Ends with the runner's result as one line: "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"

dotnet build HDRLightStudio5.sln -c Release -nologo -v q

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=TestResults/results.xml
mkdir -p TestResults
rm -f "$results"
rc=0
# -noshadow: the library finds the editor's stand-in beside itself, not in a shadow copy.
mono "$runner" \
    HDRLightStudio5/tests/bin/Release/net48/HDRLightStudio5.Tests.dll \
    HDRLightStudio5Connection3dsMax/tests/bin/Release/net48/HDRLightStudio5Connection3dsMax.Tests.dll \
    -noshadow -xml "$results" || rc=$?

[ -f "$results" ] || { echo "the test runner wrote no result" >&2; exit 1; }
count() { grep -o '<assembly [^>]*' "$results" | grep -o " $1=\"[0-9]*\"" | tr -dc '0-9\n' | awk '{ n += $1 } END { print n + 0 }'; }
echo "$(count passed) passed, $(( $(count failed) + $(count errors) )) failed"
exit $rc
