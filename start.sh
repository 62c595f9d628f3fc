#!/usr/bin/env bash
# Installs what is missing, starts MariaDB with db/ loaded, builds, makes the broker's certificate, and starts
# the site (mono-fastcgi-server4 behind nginx on 127.0.0.1:8080) and the depository stand-in (127.0.0.1:9100).
set -euo pipefail
cd "$(dirname "$0")"
SITE=$PWD/src/BackOffice
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$SITE/Web.config"; }

PACKAGES="mono-complete mono-fastcgi-server4 nginx-light mariadb-server openssl curl"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi

service mariadb start >/dev/null
mariadb < db/schema.sql
mariadb < db/sample.sql

dotnet build src/BackOffice -nologo -v q
dotnet build stubs/Depository -nologo -v q -o stubs/Depository/bin

mkdir -p "$SITE/App_Data" logs
if [ ! -f "$SITE/App_Data/broker.p12" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Sample Broker Ltd" \
        -keyout "$SITE/App_Data/broker.key" -out "$SITE/App_Data/broker.crt" 2>/dev/null
    openssl pkcs12 -export -in "$SITE/App_Data/broker.crt" -inkey "$SITE/App_Data/broker.key" -out "$SITE/App_Data/broker.p12" \
        -passout "pass:$(setting SSL_CERT_PWD)" -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg SHA1
    rm "$SITE/App_Data/broker.key"
fi

pkill -f fastcgi-mono-server4 || true
pkill -f Depository.exe || true
setsid nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:9000 > logs/fastcgi.log 2>&1 &
setsid nohup mono stubs/Depository/bin/Depository.exe http://127.0.0.1:9100/ "$(setting EDIS_CDSL_ENCRDECR_KEY)" \
    "$SITE/App_Data/broker.crt" > logs/depository.log 2>&1 &

cat > /etc/nginx/conf.d/backoffice.conf <<CONF
server {
    listen 127.0.0.1:8080;
    root $SITE;
    location ~ ^/(App_Data|bin|obj|Logs)/ { return 404; }
    location / {
        fastcgi_pass 127.0.0.1:9000;
        include /etc/nginx/fastcgi_params;
        fastcgi_param PATH_INFO "";
        fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
}
CONF
if pgrep -x nginx >/dev/null; then nginx -s reload; else nginx; fi

URL="http://127.0.0.1:8080/EDISRevokeRequest.aspx"
for i in $(seq 60); do curl -sf -o /dev/null "$URL?productCode=WAVE" && curl -s -o /dev/null http://127.0.0.1:9100/ && break; sleep 1; done
echo "Site up: $URL"
echo "Try: $URL?depository=NSDL&userCode=U1&managerIP=&dpId=IN300214&clientId=10000001&channel=WEB&productCode=WAVE&userId=U1&groupId=HO&reqId=R1&scripDetails=%5B%7B%22ISIN%22%3A%22INE012A01025%22%2C%22Quantity%22%3A90%7D%5D"
