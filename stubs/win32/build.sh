#!/bin/sh
# Buduje libwin32.so (zastępstwo bibliotek Windows pod Mono) do katalogu $1 (domyślnie stubs/win32/bin);
# ten katalog idzie do LD_LIBRARY_PATH, a src/NORREMEX.UI.dll.config kieruje do niej importy.
set -e
d=$(cd "$(dirname "$0")" && pwd)
o=${1:-$d/bin}
mkdir -p "$o"
gcc -shared -fPIC -O2 -Wall -Wno-unused-parameter -o "$o/libwin32.so" "$d/win32.c" -l:libgdiplus.so.0
