#!/usr/bin/env bash
# Builds, starts the device stand-in, runs the tests under mono (on Xvfb when there is no display)
# and stops the stand-in; exits non-zero when a test fails.
set -eu
cd "$(dirname "$0")"
./build.sh
stubs/device.sh start
trap 'stubs/device.sh stop' EXIT
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
display=""
[ -n "${DISPLAY:-}" ] || display="xvfb-run -a"
LD_PRELOAD="$PWD/stubs/bin/ptyserial.so" $display mono "$runner" tests/bin/Debug/net48/ehPtSetting.Tests.dll
