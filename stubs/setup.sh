#!/bin/sh
# Installs what the service needs, builds it and starts its stand-ins (see README): PostgreSQL for Oracle,
# aiosmtpd for the mail server, stubs/Website for the workflow website; stubs/IECapt.exe is found through /srv/wfl/app.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono-service >/dev/null || ! command -v chromium >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete chromium python3-aiosmtpd postgresql
fi
pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'wfl'\"" | grep -q 1 ||
    su postgres -c "psql -q -c \"CREATE ROLE wfl LOGIN PASSWORD 'wfl'\" -c 'CREATE DATABASE wfl OWNER wfl'"
PGPASSWORD=wfl PGOPTIONS='-c client_min_messages=warning' psql -q -h localhost -U wfl wfl -f stubs/schema.sql
mkdir -p /srv/wfl/forms/HTMLFILES /srv/wfl/mail/cur /srv/wfl/mail/new /srv/wfl/mail/tmp
ln -sfn "$PWD" /srv/wfl/app
dotnet build -v q -nologo
pgrep -f 'aiosmtpd -n' >/dev/null ||
    setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /srv/wfl/mail >/srv/wfl/smtp.log 2>&1 &
pkill -f 'Website.exe' || true
setsid mono stubs/Website/bin/Debug/net48/Website.exe >/srv/wfl/website.log 2>&1 &
for i in $(seq 30); do curl -s -o /dev/null http://localhost/Workflow/web/ && break; sleep 1; done
