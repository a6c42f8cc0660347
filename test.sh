#!/usr/bin/env bash
# Buduje wtyczkę, zastępniki i testy, po czym uruchamia testy pod Mono i Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/win32/build.sh
export LD_LIBRARY_PATH="$PWD/stubs/win32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
xvfb-run -a dotnet test NORREMEX.UI.slnx "$@"
