#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:${PORT:-8080}/ as its users use it: installs what is missing, builds, starts
# the SAP stand-in (127.0.0.1:8081), an SMTP sink (127.0.0.1:2525, mails in web/App_Data/mail.log),
# fastcgi-mono-server4 and nginx. Ctrl-C ends them all.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}; FASTCGI_PORT=${FASTCGI_PORT:-9000}
./install.sh
dotnet build -nologo -v q web/SGR.Web.csproj
sap=stubs/SapServer/SapServer.csproj
[ -f $sap ] && dotnet build -nologo -v q $sap
run=$(mktemp -d /tmp/sgr-site.XXXXXX)
pids=()
stop() { trap - EXIT; [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$run"; }
trap stop EXIT; trap 'exit 130' INT TERM
export MONO_IOMAP=all
mkdir -p web/App_Data
if [ -f $sap ]; then mono stubs/SapServer/bin/Debug/net48/SapServer.exe 8081 & pids+=($!); fi
if python3 -c 'import smtpd' 2>/dev/null; then
  python3 -u -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:2525 >>web/App_Data/mail.log 2>&1 & pids+=($!)
fi
fastcgi-mono-server4 --applications=/:"$PWD/web" --socket=tcp:127.0.0.1:$FASTCGI_PORT & pids+=($!)
sed -e "s|@PORT@|$PORT|; s|@FASTCGI_PORT@|$FASTCGI_PORT|; s|@WEB@|$PWD/web|" nginx.conf >"$run/nginx.conf"
# started as root, nginx would run its workers as nobody, who may not read the checkout
[ "$(id -u)" != 0 ] || echo 'user root;' >>"$run/nginx.conf"
nginx -p "$run/" -c nginx.conf -e error.log & pids+=($!)
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:$PORT/Account/Login && break; sleep 2; done
echo "SGR: http://127.0.0.1:$PORT/ (Ctrl-C para detener)"
wait -n || true
echo "Un proceso terminó; se detiene el sitio." >&2
