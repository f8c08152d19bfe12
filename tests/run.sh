#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests with xunit's console runner under Mono and Xvfb.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/SeldaRen.Tests -nologo -v q -clp:ErrorsOnly
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
PATH="$PWD/stubs/Explorer:$PATH" xvfb-run -a -s "-screen 0 1600x1000x24" \
  mono "$runner" tests/SeldaRen.Tests/bin/Debug/net48/SeldaRen.Tests.dll -noshadow -parallel none "$@"
