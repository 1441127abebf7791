#!/bin/bash
# Starts the launcher here against the stand-ins: sets them up, builds the launcher and runs it
# under Mono (under xvfb-run when there is no X display). Arguments go to the launcher, which
# hands them on to the game. Run as root.
set -e
cd "$(dirname "${BASH_SOURCE[0]}")/.."
bash stubs/setup.sh
dotnet build src -nologo -v quiet
display=""
[ -n "${DISPLAY:-}" ] || display="xvfb-run -a"
MONO_IOMAP=all $display mono src/bin/Debug/net48/LANPatcher.exe "$@"
