#!/usr/bin/env bash
# Builds AppMonitor3 and opens its window here, with the stand-ins from stubs/.
set -e
cd "$(dirname "$0")"
dotnet build src/AppMonitor3
export MONO_IOMAP=all MONO_REGISTRY_PATH=$PWD/stubs/registry
mono src/AppMonitor3/bin/Debug/net48/AppMonitor3.exe
