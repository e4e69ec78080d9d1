#!/usr/bin/env bash
# Starts the stand-ins in the background: the licence provider (https://localhost:5443) and the
# vendor update service (http://127.0.0.1:8085, reached through http_proxy). The localhost
# certificate is made once per machine with openssl (kept in $CERTS, so every checkout uses the same
# one) and trusted system-wide (also for Mono).
set -e
cd "$(dirname "$0")"
CERTS=${CERTS:-/usr/local/share/sync-standin}
mkdir -p "$CERTS"
if [ ! -f "$CERTS/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$CERTS/key.pem" -out "$CERTS/cert.pem" -days 825 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "extendedKeyUsage=serverAuth" 2>/dev/null
fi
if ! cmp -s "$CERTS/cert.pem" /usr/local/share/ca-certificates/sync-localhost.crt; then
  cp "$CERTS/cert.pem" /usr/local/share/ca-certificates/sync-localhost.crt
  update-ca-certificates >/dev/null 2>&1 || cert-sync --user "$CERTS/cert.pem"
fi
dotnet build SyncServer -v q -nologo >/dev/null
dotnet build UpdateService -v q -nologo >/dev/null
nohup dotnet run --no-build --project SyncServer -- --certs "$CERTS" > SyncServer.log 2>&1 &
nohup dotnet run --no-build --project UpdateService -- --folder "$PWD/UpdateService/files" > UpdateService.log 2>&1 &
for i in $(seq 1 60); do
  curl -sf https://localhost:5443/getgrpcconfig >/dev/null && curl -sf -x http://127.0.0.1:8085 http://manager.vendor.example/xml/update.aspx?App=SNC >/dev/null && break
  sleep 1
done
echo "stand-ins running (logs in stubs/*.log)"
