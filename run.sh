#!/usr/bin/env bash
# Builds the program and starts it on the desktop (DISPLAY must be set).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/CakeApp.csproj -c Release -nologo -v q
gcc -shared -fPIC -o src/bin/Release/net48/libwin32.so stubs/native/win32.c
# R: the program finds R below the R.ini location; point it at the Rterm.exe stand-in.
sed -i "s|^Location=.*|Location=$PWD/stubs/Rterm|" src/bin/Release/net48/R.ini
cd src/bin/Release/net48
MONO_IOMAP=all exec mono CakeApp.exe "$@"
