#!/usr/bin/env bash
# Builds every project and runs every test (the README's one command).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Configurator.sln -c Release
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The window tests hang now and then under Mono (a modal dialog that never closes): a run past 15 minutes is stopped,
# the test it stopped in is named, and the suite runs again (four tries at most).
for attempt in 1 2 3 4; do
  rc=0
  timeout 900 xvfb-run -a mono "$runner" tests/bin/Tests.dll -parallel none -verbose -xml tests/bin/results.xml > tests/bin/run.log 2>&1 || rc=$?
  grep -v "\[STARTING\]\|\[FINISHED\]" tests/bin/run.log || true
  [ "$rc" -eq 124 ] || break
  echo "test run $attempt stopped after 15 minutes in: $(grep '\[STARTING\]' tests/bin/run.log | tail -1)"
done
[ "$rc" -eq 0 ] || exit "$rc"
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
