#!/usr/bin/env bash
# Builds AppMonitor3 and opens its window here, with the stand-ins from stubs/: the panel units
# answer on COM1 and on 127.0.0.1:2323 (or the port given as the first argument).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c
dotnet build src/AppMonitor3
export COMM_DEVICE_DIR=$(mktemp -d)
python3 stubs/panelunit.py stubs/readings.txt "$COMM_DEVICE_DIR" "${1:-2323}" &
trap 'kill $!' EXIT
export LD_LIBRARY_PATH=$PWD/stubs MONO_IOMAP=all MONO_REGISTRY_PATH=$PWD/stubs/registry
mono src/AppMonitor3/bin/Debug/net48/AppMonitor3.exe
