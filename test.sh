#!/usr/bin/env bash
# Builds the program and its tests, then runs every test under Mono and Xvfb, one at a time, since
# the WinForms tests are not safe to run on several threads at once.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/CakeApp.Tests/CakeApp.Tests.csproj -c Release -nologo -v q
gcc -shared -fPIC -o tests/CakeApp.Tests/bin/Release/net48/libwin32.so stubs/native/win32.c
sed -i "s|^Location=.*|Location=$PWD/stubs/Rterm|" tests/CakeApp.Tests/bin/Release/net48/R.ini
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
cd tests/CakeApp.Tests/bin/Release/net48
# The program keeps its settings under the user's data folder; the tests keep theirs apart.
export XDG_DATA_HOME="$(mktemp -d)"
trap 'rm -rf "$XDG_DATA_HOME"' EXIT
MONO_IOMAP=all xvfb-run -a mono "$runner" CakeApp.Tests.dll -noappdomain -parallel none "$@"
