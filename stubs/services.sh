# Starts, on this machine, what the program talks to: MariaDB with the GDC schema (stubs/gdc), the
# cloud service stand-in (stubs/cloud) with its local certificate (stubs/cert) and the receipt printer
# stand-in (stubs/printer). Sourced by tests/run and stubs/start from the repository root, as root.
# Logs, the printer's output and the pid files go to $RUN_DIR (default ./run).
RUN_DIR="${RUN_DIR:-$PWD/run}"
CLOUD_PORT="${CLOUD_PORT:-5443}"

services_start() {
    mkdir -p "$RUN_DIR"
    sh stubs/cert/make-cert.sh
    service mariadb start >/dev/null
    mariadb -e "CREATE DATABASE IF NOT EXISTS gdc;
        CREATE USER IF NOT EXISTS 'gdc'@'127.0.0.1' IDENTIFIED BY 'gdc';
        CREATE USER IF NOT EXISTS 'gdc'@'localhost' IDENTIFIED BY 'gdc';
        GRANT ALL ON gdc.* TO 'gdc'@'127.0.0.1';
        GRANT ALL ON gdc.* TO 'gdc'@'localhost';"
    mariadb gdc < stubs/gdc/schema.sql
    dotnet build stubs/cloud/Cloud.csproj -o "$RUN_DIR/cloud" -v q -nologo >/dev/null
    dotnet "$RUN_DIR/cloud/CloudStub.dll" --port "$CLOUD_PORT" --data stubs/cloud/data.json --cert stubs/cert/out \
        > "$RUN_DIR/cloud.log" 2>&1 &
    echo $! > "$RUN_DIR/cloud.pid"
    python3 stubs/printer/printer.py --port 9100 --out "$RUN_DIR/printer" > "$RUN_DIR/printer.log" 2>&1 &
    echo $! > "$RUN_DIR/printer.pid"
    for i in $(seq 1 60); do
        curl -s --cacert stubs/cert/out/ca.crt -o /dev/null "https://127.0.0.1:$CLOUD_PORT/debug/state" && return 0
        sleep 1
    done
    echo "the cloud stand-in did not start: see $RUN_DIR/cloud.log" >&2
    return 1
}

services_stop() {
    for p in cloud printer; do
        [ -f "$RUN_DIR/$p.pid" ] && kill "$(cat "$RUN_DIR/$p.pid")" 2>/dev/null
        rm -f "$RUN_DIR/$p.pid"
    done
    return 0
}
