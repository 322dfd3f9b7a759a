#!/usr/bin/env bash
# Installs what the build, the tests and the start need, once: Debian packages (Mono, its FastCGI host,
# nginx, ODBC with the SQLite3 driver, the en-US Hunspell dictionary, the Prototype JavaScript library).
# NuGet packages come in through restore.
set -euo pipefail
need=()
for p in mono-devel mono-fastcgi-server4 nginx-light unixodbc libsqliteodbc hunspell-en-us sqlite3 libjs-prototype; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
