#!/usr/bin/env bash
# Builds every project of the solution into bin/; "./build.sh test" also runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Obvilix.sln -nologo -v q -clp:ErrorsOnly
if [ "${1:-}" = "test" ]; then
  runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
  xvfb-run -a mono "$runner" bin/Obvilix.Tests.dll -parallel none -noshadow
fi
