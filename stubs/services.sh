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
    command -v slapd >/dev/null || [ -x /usr/sbin/slapd ] || missing+=(slapd ldap-utils)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
        # Debian starts its own slapd on port 389; the directory stand-in needs that port.
        service slapd stop >/dev/null 2>&1 || true
    fi
}

# The build reports on stderr, so standard output holds only what the program prints.
build() {
    dotnet build "$ROOT/AdminCustomInstall.sln" -nologo -v q >&2
}

export MONO_IOMAP=all
export PATH="$ROOT/stubs/bin:$PATH"
# The instance-metadata service: nothing answers on this port until the Azure stand-in starts.
export AZURE_METADATA_URL=http://127.0.0.1:9

# The SQL Server stand-in's admin login, and the databases and login it starts with (the tests drop them).
export SQLSERVER_ADMIN=sa SQLSERVER_ADMIN_PASSWORD='Adm1n!Stand-in'
SQLSERVER_DATABASES=("Sales']DB" "Archive")
SQLSERVER_LOGINS=("Sp'User]1")

# The Azure stand-in's service principal and managed-identity header.
export AZURE_STANDIN_TENANT_ID=72f988bf-0000-4000-8000-000000000001
export AZURE_STANDIN_CLIENT_ID=4c6f1b1e-0000-4000-8000-000000000002
export AZURE_STANDIN_CLIENT_SECRET=stand-in-client-secret
AZURE_IDENTITY_HEADER=stand-in-identity-header

STARTED_PIDS=()
stop_services() {
    for pid in "${STARTED_PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
}

# True when something listens on the local TCP port.
port_open() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

# Waits until something listens on the TCP port, for at most 30 seconds.
wait_for_port() {
    for _ in $(seq 60); do
        port_open "$1" && return 0
        sleep 0.5
    done
    echo "nothing listens on port $1" >&2
    return 1
}

# Starts each stand-in whose port is free; one already running is left as it is.
start_services() {
    if ! port_open 1433; then
        local seeds=()
        for name in "${SQLSERVER_DATABASES[@]}"; do seeds+=(--database "$name"); done
        for name in "${SQLSERVER_LOGINS[@]}"; do seeds+=(--login "$name"); done
        dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" --admin "$SQLSERVER_ADMIN" \
            --password "$SQLSERVER_ADMIN_PASSWORD" "${seeds[@]}" >"$RUN_DIR/sqlserver.log" 2>&1 &
        STARTED_PIDS+=($!)
        wait_for_port 1433
    fi
    if ! port_open 40080; then
        dotnet "$ROOT/stubs/Azure/bin/Debug/net10.0/Azure.dll" --ca-dir "$RUN_DIR/azure-ca" \
            --metadata "$ROOT/stubs/Azure/instance-metadata.json" --identity-header "$AZURE_IDENTITY_HEADER" \
            --tenant "$AZURE_STANDIN_TENANT_ID" --client-id "$AZURE_STANDIN_CLIENT_ID" \
            --client-secret "$AZURE_STANDIN_CLIENT_SECRET" >"$RUN_DIR/azure.log" 2>&1 &
        STARTED_PIDS+=($!)
        wait_for_port 40080
    fi
    if ! port_open 389; then
        local ldap="$RUN_DIR/ldap"
        rm -rf "$ldap" && mkdir -p "$ldap/db"
        sed -e "s#@LDAP_DIR@#$ROOT/stubs/ldap#" -e "s#@RUN_DIR@#$ldap#" "$ROOT/stubs/ldap/slapd.conf" >"$ldap/slapd.conf"
        /usr/sbin/slapadd -q -f "$ldap/slapd.conf" -l "$ROOT/stubs/ldap/directory.ldif"
        /usr/sbin/slapd -d 0 -f "$ldap/slapd.conf" -h ldap://127.0.0.1:389/ >"$ldap/slapd.log" 2>&1 &
        STARTED_PIDS+=($!)
        wait_for_port 389
    fi
    cert-sync --user "$RUN_DIR/azure-ca/ca.crt" >/dev/null
    export AZURE_METADATA_URL=http://127.0.0.1:40080
    export IDENTITY_ENDPOINT=http://127.0.0.1:40080/msi/token IDENTITY_HEADER="$AZURE_IDENTITY_HEADER"
    export HTTPS_PROXY=http://127.0.0.1:43128 NO_PROXY=127.0.0.1,localhost
}

# What test.sh and start.sh both do first: install, build, start the stand-ins, and stop those
# they started when the script exits.
prepare() {
    install_packages
    build
    trap stop_services EXIT
    start_services
}
