#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono in a virtual
# X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/PelteTor.Tests.csproj -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Release/net48/PelteTor.Tests.dll -parallel none -noshadow "$@"
