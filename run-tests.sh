#!/usr/bin/env bash
# Installs what this machine lacks (Mono), starts the stand-ins (stubs/start), builds the solution
# and runs the tests under Mono, then stops the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
stubs/start
trap stubs/stop EXIT
# GetLanguageInfo checks the page's files with backslash paths: Mono maps them with MONO_IOMAP.
export MONO_IOMAP=all
dotnet test CalreRio.Portals.Data.slnx
