#!/usr/bin/env bash
# Builds the program and starts it on the desktop (DISPLAY must be set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/CakeApp.csproj -c Release -nologo -v q
gcc -shared -fPIC -o src/bin/Release/net48/libwin32.so stubs/native/win32.c
cd src/bin/Release/net48
MONO_IOMAP=all exec mono CakeApp.exe "$@"
