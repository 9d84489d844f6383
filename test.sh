#!/usr/bin/env bash
# Builds the solution, starts the stand-ins that the tests need, runs the tests under Mono in a
# virtual display, and stops what it started. Fails when a test fails.
set -euo pipefail
source "$(dirname "$0")/stubs/services.sh"
prepare
xvfb-run -a dotnet test "$ROOT/AdminCustomInstall.sln" --no-build -nologo
