#!/usr/bin/env bash
# Starts the program as a user does: the web service stand-in in the background on 127.0.0.1:8700
# (the address HMScanner.exe.config names), then the launcher HMScanner1.2.0.exe from the output
# folder, which starts HMScanner.exe there. Typed commands go to the program (see README).
# Arguments go to the service stand-in (--version, --update-folder, --miniapp-folder, --mathpix).
set -e
cd "$(dirname "$0")"
[ -f out/HMScanner.exe ] || dotnet build HMScanner.slnx -v q -nologo >&2
cd out
# The launcher names HMScanner.exe with a backslash: Mono maps it (MONO_IOMAP), and finds the
# program's assemblies and Windows' DLL stand-ins here (MONO_PATH, LD_LIBRARY_PATH).
export LANG=C.UTF-8 MONO_IOMAP=all MONO_PATH="$PWD" LD_LIBRARY_PATH="$PWD"
mono HMScannerServer.exe --port 8700 "$@" &
service=$!
trap 'kill $service 2>/dev/null' EXIT
sleep 1
mono HMScanner1.2.0.exe
# The program the launcher started here: "<this folder>\HMScanner.exe" in its command line.
while pgrep -f " $PWD\\\\HMScanner\\.exe" >/dev/null; do sleep 0.5; done
