#!/usr/bin/env bash
# Starts the wizard under Mono:
#   bash start.sh                                  the wizard
#   bash start.sh <config folder> <dist folder>    the Azure infrastructure-as-code install
#   bash start.sh msi [APPDIR]                     the wizard through CustomActions.Install
#   bash start.sh import-users                     the example that opens the import-users dialog
set -euo pipefail
source "$(dirname "$0")/stubs/services.sh"
prepare

display=()
[ -n "${DISPLAY:-}" ] || display=(xvfb-run -a)
if [ "${1:-}" = msi ]; then
    "${display[@]}" mono "$ROOT/stubs/msiexec/bin/Debug/net48/msiexec.exe" \
        "$ROOT/002_AdminCustomInstallWixLib/bin/Debug/net48/AdminCustomInstallWixLib.dll" Install "APPDIR=${2:-$ROOT}"
elif [ "${1:-}" = import-users ]; then
    "${display[@]}" mono "$ROOT/examples/ImportUsers/bin/Debug/net48/ImportUsers.exe"
else
    "${display[@]}" mono "$ROOT/001_AdminCustomInstall/bin/Debug/net48/AdminCustomInstall.exe" "$@"
fi
