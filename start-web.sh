#!/bin/bash
# Lays out the web application in site/ (pages, Global.asax, web.config, Urls.xml, bin/ with every
# assembly and data file) and starts it: the SQL Server stand-in, fastcgi-mono-server4 with the
# application at /wifiowl, nginx on 127.0.0.1:$WEB_PORT in front, serving static files itself, and
# ControllerService from the site's bin with mono-service.
# Usage: ./start-web.sh [start|stop]   Settings: WEB_PORT (8080), FASTCGI_PORT (9001), WEB_SITE (site/; absolute).
cd "$(dirname "$0")"
root=$PWD
site=${WEB_SITE:-$root/site}
port=${WEB_PORT:-8080}
fport=${FASTCGI_PORT:-9001}

stop() {
    if [ -f "$site/logs/ControllerService.lock" ]; then
        pid=$(cat "$site/logs/ControllerService.lock"); kill "$pid" 2>/dev/null
        for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    fi
    [ -f "$site/nginx.pid" ] && nginx -c "$site/nginx.conf" -s stop 2>/dev/null
    [ -f "$site/fastcgi.pid" ] && kill "$(cat "$site/fastcgi.pid")" 2>/dev/null
    rm -f "$site/fastcgi.pid"
    stubs/SqlServer/sqlserver.sh stop
}

if [ "$1" = stop ]; then stop; exit 0; fi
set -e
[ -f out/Belronor.WiFiOwl.Web.dll ] || dotnet build WiFiOwl.sln -nologo -v q -clp:ErrorsOnly
mkdir -p "$site/bin" "$site/logs" "$site/reports" "$site/agent"
# web.config and Urls.xml are rewritten by the application: copied only once
for f in 015_BelronorWiFiOwl/web/*; do
    case "$(basename "$f")" in web.config|Urls.xml) cp -n "$f" "$site/";; *) cp -r "$f" "$site/";; esac
done
# so is the service's configuration
for f in out/*; do
    case "$(basename "$f")" in ControllerService.exe.config) cp -n "$f" "$site/bin/";; *) cp -r "$f" "$site/bin/";; esac
done
sed -e "s|@SITE@|$site|g" -e "s|@PORT@|$port|g" -e "s|@FPORT@|$fport|g" > "$site/nginx.conf" <<'CONF'
worker_processes 1;
pid @SITE@/nginx.pid;
error_log @SITE@/logs/nginx-error.log;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log @SITE@/logs/nginx-access.log;
    client_body_temp_path @SITE@/logs/nginx-body;
    fastcgi_temp_path @SITE@/logs/nginx-fastcgi;
    server {
        listen 127.0.0.1:@PORT@;
        # Mono names no charset: the application's pages and the saved report results are written in UTF-8
        charset utf-8;
        location = / { return 302 /wifiowl/; }
        location ~ ^/wifiowl/(.*\.(aspx|ascx|asmx|ashx|axd))$ {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME @SITE@/$1;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:@FPORT@;
            fastcgi_buffering off;
            fastcgi_read_timeout 600s;
        }
        location /wifiowl/ {
            alias @SITE@/;
            index wiFiDefault.aspx;
        }
    }
}
CONF
stop >/dev/null 2>&1 || true
# Windows sign-in to SQL Server (integrated security=sspi) goes through gss-ntlmssp: the account in NTLM_USER_FILE, else this one
[ -n "$NTLM_USER_FILE" ] || { export NTLM_USER_FILE=$PWD/ntlm_user; echo "$(hostname -s):$(whoami):standin" > "$NTLM_USER_FILE"; }
stubs/SqlServer/sqlserver.sh start >/dev/null
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/wifiowl:"$site/" /socket=tcp:127.0.0.1:$fport \
    > "$site/logs/fastcgi.log" 2>&1 &
echo $! > "$site/fastcgi.pid"
nginx -c "$site/nginx.conf"
(cd "$site/bin" && MONO_IOMAP=all mono-service -l:"$site/logs/ControllerService.lock" ControllerService.exe)
for i in $(seq 1 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$fport") 2>/dev/null && break
    sleep 0.2
done
echo "Wifi-Owl web UI: http://127.0.0.1:$port/wifiowl/"
