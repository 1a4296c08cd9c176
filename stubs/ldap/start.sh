#!/bin/sh
# Starts the stand-in for the company's Active Directory (run as root): maps the host name that
# ADuser's path LDAP://dc=corp,dc=example names to this machine and serves users.ldif there.
set -e
cd "$(dirname "$0")"
grep -q ' dc=corp,dc=example$' /etc/hosts || echo '127.0.0.1 dc=corp,dc=example' >> /etc/hosts
pkill -x slapd && sleep 1 || true
rm -rf /tmp/corp-ldap && mkdir -p /tmp/corp-ldap
slapadd -f slapd.conf -l users.ldif
slapd -f slapd.conf -h ldap://127.0.0.1:389/
