#!/usr/bin/env bash
# Starts the stand-ins in the background: the licence provider (https://localhost:5443) and the
# vendor update service (http://127.0.0.1:8085, reached through http_proxy). The localhost
# certificate is made once with openssl and trusted system-wide (also for Mono).
set -e
cd "$(dirname "$0")"
mkdir -p certs
if [ ! -f certs/cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout certs/key.pem -out certs/cert.pem -days 825 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "extendedKeyUsage=serverAuth" 2>/dev/null
  cp certs/cert.pem /usr/local/share/ca-certificates/sync-localhost.crt
  update-ca-certificates >/dev/null 2>&1 || cert-sync --user certs/cert.pem
fi
dotnet build SyncServer -v q -nologo >/dev/null
dotnet build UpdateService -v q -nologo >/dev/null
nohup dotnet run --no-build --project SyncServer -- --certs "$PWD/certs" > SyncServer.log 2>&1 &
nohup dotnet run --no-build --project UpdateService -- --folder "$PWD/UpdateService/files" > UpdateService.log 2>&1 &
for i in $(seq 1 60); do
  curl -sf https://localhost:5443/getgrpcconfig >/dev/null && curl -sf -x http://127.0.0.1:8085 http://manager.vendor.example/xml/update.aspx?App=SNC >/dev/null && break
  sleep 1
done
echo "stand-ins running (logs in stubs/*.log)"
