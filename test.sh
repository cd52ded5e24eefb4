#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono in a virtual
# X display, one test class to a process.
# A thing of Mono's, not of the program, now and then ends a test process: its GDI+
# (libgdiplus over pango) is not safe for windows painted on two threads, as the program's
# worker threads do with their message boxes, and corrupts its heap or hangs in the crash
# handler. So each class runs under a time limit, and a class whose run failed runs again, up to
# three runs; a real fault fails all three.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/PelteTor.Tests.csproj -c Release -nologo -v q || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
failed=0
for class in $(sed -n 's/^ *public class \([A-Za-z]*\).*/\1/p' tests/*.cs); do
	for run in 1 2 3; do
		MONO_IOMAP=all xvfb-run -a timeout -k 10 120 mono "$runner" tests/bin/Release/net48/PelteTor.Tests.dll \
			-class "PelteTor.Tests.$class" -parallel none -noshadow "$@" && continue 2
		echo "$class: run $run failed"
	done
	failed=1
done
exit $failed
