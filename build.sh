#!/usr/bin/env bash
# Installs the Debian packages the project needs when they are missing, then builds the program,
# the tests, the device stand-in and the serial line's preload library.
set -eu
cd "$(dirname "$0")"
missing=""
for package in mono-devel xvfb xauth socat gcc; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/ehPtSetting.Tests.csproj
dotnet build stubs/DeviceStandIn/DeviceStandIn.csproj
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/ptyserial.so stubs/ptyserial.c -ldl
