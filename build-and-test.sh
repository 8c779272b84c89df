#!/usr/bin/env bash
# Builds every project and runs every test (the README's one command).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Configurator.sln -c Release
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# A run that hangs is stopped after 15 minutes and the test it stopped in is named (the full log is tests/bin/run.log).
rc=0
rm -f tests/bin/results.xml
timeout 900 xvfb-run -a mono "$runner" tests/bin/Tests.dll -parallel none -noshadow -verbose -xml tests/bin/results.xml > tests/bin/run.log 2>&1 || rc=$?
grep -v "\[STARTING\]\|\[FINISHED\]" tests/bin/run.log || true
[ "$rc" -ne 124 ] || echo "the test run stopped after 15 minutes in: $(grep '\[STARTING\]' tests/bin/run.log | tail -1)"
[ -f tests/bin/results.xml ] && python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit "$rc"
