#!/usr/bin/env bash
# Uruchamia zastępnik AutoCAD-a (stubs/AutoCAD/Host) z wtyczką NORREMEX.UI; polecenia LISP wpisuje się w jego linii poleceń.
# Bez ekranu (brak DISPLAY) okna trafiają na Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/win32/build.sh
dotnet build -v q -nologo NORREMEX.UI.slnx >/dev/null
export LD_LIBRARY_PATH="$PWD/stubs/win32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export MONO_IOMAP=all
host=(mono stubs/AutoCAD/Host/bin/Debug/net48/AutoCADHost.exe src/bin/Debug/net48/NORREMEX.UI.dll "$@")
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a "${host[@]}"; else exec "${host[@]}"; fi
