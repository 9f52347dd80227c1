#!/bin/bash
# Builds the native stand-ins: every stubs/<name>/*.c into stubs/bin/<name>.dll.so, the file the
# .NET loader finds on Linux for [DllImport("<name>.dll")].
set -e
cd "$(dirname "$0")"
mkdir -p bin
for dir in */; do
    name=${dir%/}
    ls "$name"/*.c >/dev/null 2>&1 || continue
    cp "$name"/*.dat bin/ 2>/dev/null || true
    gcc -shared -fPIC -O2 -Wall -o "bin/$name.dll.so" "$name"/*.c -lm -lpthread
done
