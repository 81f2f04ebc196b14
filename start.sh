#!/usr/bin/env bash
# Builds the service and starts it on loopback: the database stand-in, fastcgi-mono-server4 and nginx.
set -e
cd "$(dirname "$0")"
run=/tmp/ralvalio
while pkill -f "stubs/sqlserver.py|fastcgi-mono-server4.exe /applications=/:$PWD/src|nginx -p $run"; do sleep 1; done
dotnet build src
mkdir -p $run
python3 stubs/sqlserver.py 14330 sql/Northwind.sql > $run/sqlserver.log 2>&1 < /dev/null &
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9088 > $run/mono.log 2>&1 < /dev/null &
cat > $run/nginx.conf <<CONF
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
	access_log off;
	server {
		listen 127.0.0.1:8088;
		root $PWD/src;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9088;
		}
	}
}
CONF
nginx -p $run -c nginx.conf
url=http://127.0.0.1:8088/ZALREREXNorhwindDataService.asmx
for i in $(seq 120); do
	curl -sf "$url?WSDL" > /dev/null && echo "$url" && exit 0
	sleep 1
done
echo "no answer from $url; see $run/*.log" >&2
exit 1
