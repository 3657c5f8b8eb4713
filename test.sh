#!/bin/bash
# Builds the serial stand-in's shim, the library, the example and the tests, then runs the tests.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptylines.so stubs/ptylines.c -ldl
dotnet build example
MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/ptylines.so" xvfb-run -a dotnet test tests
