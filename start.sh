#!/usr/bin/env bash
# Starts the BMS device stand-in behind a pseudo-terminal, then BatteryView (under xvfb-run when
# there is no display). Type the printed port path into the window's Port box and press Connect.
#   BMS_PORT   the pseudo-terminal link (default /tmp/ttyBMS)
#   arguments  the stand-in's options (default: a DemoPack device on board DPB-01; add --boot to
#              start it stuck in its bootloader)
set -euo pipefail
cd "$(dirname "$0")"
port=${BMS_PORT:-/tmp/ttyBMS}
[ $# -gt 0 ] || set -- --name DemoPack --board DPB-01 --barcode SN0001 --coul 52000 --image /tmp/bms-received.bin

dotnet build -v q -nologo BatteryView.csproj
dotnet build -v q -nologo stubs/BmsDevice/BmsDevice.csproj
mkdir -p stubs/pty/bin
gcc -shared -fPIC -O2 -o stubs/pty/bin/ioctl_shim.so stubs/pty/ioctl_shim.c -ldl

socat pty,raw,echo=0,link="$port" EXEC:"mono $PWD/stubs/BmsDevice/bin/Debug/net48/BmsDevice.exe $*" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null' EXIT
while [ ! -e "$port" ]; do sleep 0.2; done
echo "BMS device stand-in on serial port: $port (received images go where its --image says)"

run=(env MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/pty/bin/ioctl_shim.so" mono bin/Debug/net48/BatteryView.exe)
if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
