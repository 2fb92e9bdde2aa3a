#!/bin/sh
# Stand-in for the cloud service's public TLS certificate: makes a local CA and a server
# certificate for localhost and 127.0.0.1 (used by stubs/cloud), and makes the system and Mono
# trust the CA. Generated files go to stubs/cert/out/ (git-ignored). Run as root.
# Usage: stubs/cert/make-cert.sh   (keeps an existing CA and certificate; delete out/ to renew)
set -e
DIR="$(cd "$(dirname "$0")" && pwd)/out"
mkdir -p "$DIR"
cd "$DIR"

if [ ! -f ca.key ] || [ ! -f ca.crt ]; then
    openssl genpkey -quiet -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out ca.key
    openssl req -x509 -key ca.key -sha256 -days 3650 -out ca.crt -subj "/CN=Front Local Test CA" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,keyCertSign,cRLSign"
fi

if [ ! -f server.key ] || [ ! -f server.crt ]; then
    openssl genpkey -quiet -algorithm RSA -pkeyopt rsa_keygen_bits:2048 -out server.key
    openssl req -new -key server.key -sha256 -out server.csr -subj "/CN=localhost"
    printf '%s\n' \
        "basicConstraints=CA:FALSE" \
        "keyUsage=critical,digitalSignature,keyEncipherment" \
        "extendedKeyUsage=serverAuth" \
        "subjectAltName=DNS:localhost,DNS:127.0.0.1,IP:127.0.0.1" > server.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial \
        -days 825 -sha256 -extfile server.ext -out server.crt
    rm -f server.csr server.ext
fi

# Trust the CA: system store (OpenSSL, .NET) and Mono's store.
cp ca.crt /usr/local/share/ca-certificates/front-local-test-ca.crt
update-ca-certificates >/dev/null
if command -v cert-sync >/dev/null 2>&1; then
    cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
else
    echo "cert-sync not found: install mono-complete, then run this script again" >&2
fi
echo "certificate: $DIR/server.crt  key: $DIR/server.key  CA: $DIR/ca.crt"
