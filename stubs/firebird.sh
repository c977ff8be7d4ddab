#!/usr/bin/env bash
# Stand-in for the customer's Firebird server: installs Debian's firebird3.0-server when it is
# missing, starts it, gives SYSDBA the password the panels use (masterkey), maps the alias
# ZENRIZOG5 to a database file and creates that database anew from stubs/zenrizog5.sql.
set -euo pipefail
aqui=$(cd "$(dirname "$0")" && pwd)
conf=/etc/firebird/3.0
banco=/var/lib/firebird/3.0/data/zenrizog5.fdb

if ! command -v isql-fb >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y firebird3.0-server
fi

if ! pgrep -x fbguard >/dev/null; then
    install -d -o firebird -g firebird /run/firebird3.0
    runuser -u firebird -- /usr/sbin/fbguard -daemon -forever
fi
for i in $(seq 30); do (echo > /dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done

if ! gsec -user sysdba -password masterkey -display sysdba >/dev/null 2>&1; then
    . "$conf/SYSDBA.password"
    gsec -user sysdba -password "$ISC_PASSWORD" -modify sysdba -pw masterkey
fi

grep -q '^ZENRIZOG5 ' "$conf/databases.conf" || echo "ZENRIZOG5 = $banco" >> "$conf/databases.conf"

rm -f "$banco"
echo "create database 'localhost:ZENRIZOG5' user 'SYSDBA' password 'masterkey';" | isql-fb -q
isql-fb -q -bail -user SYSDBA -password masterkey -i "$aqui/zenrizog5.sql" localhost:ZENRIZOG5
echo "ZENRIZOG5 is ready on 127.0.0.1:3050"
