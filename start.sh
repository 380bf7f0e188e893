#!/usr/bin/env bash
# Builds if needed, starts the device stand-in, runs the program (on Xvfb when there is no
# display) and stops the stand-in when the program ends.
set -eu
cd "$(dirname "$0")"
[ -f src/bin/Debug/net48/ehPtSetting.exe ] && [ -f stubs/bin/ptyserial.so ] || ./build.sh
stubs/device.sh start
trap 'stubs/device.sh stop' EXIT
display=""
[ -n "${DISPLAY:-}" ] || display="xvfb-run -a"
LD_PRELOAD="$PWD/stubs/bin/ptyserial.so" $display mono src/bin/Debug/net48/ehPtSetting.exe
