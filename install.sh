#!/usr/bin/env bash
# Installs what the project needs when it is missing: Mono, its FastCGI host and nginx (Debian packages),
# and the front-end packages (npm).
set -e
cd "$(dirname "$0")"
need=()
for package in mono-complete mono-fastcgi-server4 nginx-light fonts-dejavu-core; do
  dpkg -s "$package" >/dev/null 2>&1 || need+=("$package")
done
if [ ${#need[@]} -gt 0 ]; then
  sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y "${need[@]}"
fi
if [ -f web/package.json ] && [ ! -d web/node_modules ]; then
  (cd web && npm install --no-audit --no-fund)
fi
