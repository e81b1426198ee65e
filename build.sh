#!/usr/bin/env bash
# Builds the native stand-ins and the library, then runs the tests under Mono.
# Usage: bash build.sh [extra dotnet test arguments]
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/bin
for name in mbcheck mbclean iphlpapi; do
    if [ -f "stubs/$name/$name.c" ]; then
        gcc -shared -fPIC -O2 -Wall -o "stubs/bin/lib$name.so" "stubs/$name/$name.c" -lpthread
    fi
done
export LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
dotnet build example/DrabeRia.Example.csproj
dotnet test tests/DrabeRia.Libs.Tests.csproj "$@"
