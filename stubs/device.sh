#!/usr/bin/env bash
# Starts or stops the device stand-in on a virtual serial line: a socat pty pair whose one end is
# linked at /dev/ttyUSB0 for the program, while the stand-in (stubs/DeviceStandIn, with the
# library stubs/bin/ptyserial.so preloaded) serves the other end at address 1. Built by build.sh.
# Usage: stubs/device.sh start|stop
set -eu
here=$(cd "$(dirname "$0")" && pwd)
run=$here/bin
case "${1:-}" in
start)
    "$0" stop
    socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$run/device-tty" &
    echo $! > "$run/socat.pid"
    for i in $(seq 50); do
        [ -e /dev/ttyUSB0 ] && [ -e "$run/device-tty" ] && break
        sleep 0.1
    done
    LD_PRELOAD="$run/ptyserial.so" mono "$here/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe" "$run/device-tty" > "$run/device.log" 2>&1 &
    echo $! > "$run/device.pid"
    for i in $(seq 100); do
        grep -q "Device stand-in" "$run/device.log" && exit 0
        sleep 0.1
    done
    echo "the device stand-in did not start: $run/device.log" >&2
    exit 1
    ;;
stop)
    for name in device socat; do
        if [ -f "$run/$name.pid" ]; then
            kill "$(cat "$run/$name.pid")" 2>/dev/null || true
            rm -f "$run/$name.pid"
        fi
    done
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
