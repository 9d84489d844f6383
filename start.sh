#!/usr/bin/env bash
# Starts the wizard under Mono:
#   bash start.sh                                  the wizard
#   bash start.sh <config folder> <dist folder>    the Azure infrastructure-as-code install
#   bash start.sh msi [APPDIR]                     the wizard through CustomActions.Install
set -euo pipefail
source "$(dirname "$0")/stubs/services.sh"
install_packages
build
trap stop_services EXIT
start_services

display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
if [ "${1:-}" = msi ]; then
    "${display[@]}" mono "$ROOT/stubs/msiexec/bin/Debug/net48/msiexec.exe" \
        "$ROOT/002_AdminCustomInstallWixLib/bin/Debug/net48/AdminCustomInstallWixLib.dll" Install "APPDIR=${2:-$ROOT}"
else
    "${display[@]}" mono "$ROOT/001_AdminCustomInstall/bin/Debug/net48/AdminCustomInstall.exe" "$@"
fi
