#!/bin/sh
# Makes this machine's test certificate for the vendor services stand-in (Program.cs): subject CN=agentupdates.localhost
# (the updater accepts only a certificate whose subject contains "agentupdates"), valid for 127.0.0.1 and localhost.
# Mono's HttpListener serves HTTPS on port N with ~/.config/.mono/httplistener/N.cer and N.pvk; the certificate is
# also added to the current user's trusted roots of Mono, so that Mono's clients find no SSL policy error.
# No private key is kept in the repository. Usage: make-cert.sh [https port (8443)]
set -e
port=${1:-8443}
dir="$HOME/.config/.mono/httplistener"
tmp=$(mktemp -d)
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=agentupdates.localhost" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
openssl x509 -in "$tmp/cert.pem" -outform DER -out "$dir/$port.cer"
openssl rsa -in "$tmp/key.pem" -outform PVK -pvk-none -out "$dir/$port.pvk" 2>/dev/null
cert-sync --user "$tmp/cert.pem"
rm -rf "$tmp"
