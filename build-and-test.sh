#!/usr/bin/env bash
# Builds every project and runs every test (the README's one command).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Configurator.sln -c Release
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Tests.dll -parallel none
