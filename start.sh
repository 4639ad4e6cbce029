#!/usr/bin/env bash
# Builds ObdaNor and the stand-in (stubs/), then starts ObdaNor under Mono with the stand-in
# attached, from its own folder: on the current DISPLAY, else on its own Xvfb with trayer as the
# tray. The stand-in's STUB_ settings (README) pass through.
set -euo pipefail
cd "$(dirname "$0")"
bash install-deps.sh
make -s -C stubs
dotnet build ObdaNor/ObdaNor.csproj -c Release -nologo -v quiet -clp:ErrorsOnly
out=ObdaNor/bin/Release/net48
cp stubs/libwin32stub.so stubs/ObdaNor.exe.config "$out/"
# The per-user Run key that Windows always has, for the StartUp box.
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:${XVFB_DISPLAY:-77}
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 &
    sleep 1
    trayer --edge bottom --align right --widthtype request --height 24 >/dev/null 2>&1 &
    sleep 1
fi
# Windows always has a named culture; Mono takes the invariant one from an unset or C locale.
case "${LANG:-C}" in C|C.*|POSIX) export LANG=en_US.UTF-8 ;; esac
cd "$out"
MONO_IOMAP=all exec mono ObdaNor.exe
