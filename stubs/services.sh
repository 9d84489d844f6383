# Sourced by test.sh and start.sh: installs what the project needs, builds it, sets the variables
# that point the program at this machine, and starts and stops the stand-ins under stubs/.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN_DIR="$ROOT/.tmp"
mkdir -p "$RUN_DIR"

install_packages() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    command -v xvfb-run >/dev/null || missing+=(xvfb)
    command -v xauth >/dev/null || missing+=(xauth)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    dotnet build "$ROOT/AdminCustomInstall.sln" -nologo -v q
}

export MONO_IOMAP=all
export PATH="$ROOT/stubs/bin:$PATH"
# The instance-metadata service: nothing answers on this port until the Azure stand-in starts.
export AZURE_METADATA_URL=http://127.0.0.1:9

STARTED_PIDS=()
stop_services() {
    for pid in "${STARTED_PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
}

start_services() {
    :
}
