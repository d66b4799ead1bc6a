#!/usr/bin/env bash
# Arranca, si no corren ya, lo que el programa y las pruebas necesitan en esta maquina (como root):
# los nombres de host del codigo apuntados a 127.0.0.1, MariaDB con la base dbphash, el S3 local
# (s3rver) y los servicios HTTP de servicios.py. Luego corre, con el entorno del aws CLI, el comando
# que se le pase: bash stubs/start.sh dotnet test
set -euo pipefail
aqui="$(cd "$(dirname "$0")" && pwd)"
raiz="$(dirname "$aqui")"

for h in db.example videolist.example videolist-a.example monitor.example health.example videoteca.example smtp.gmail.com www.google.com; do
  grep -qE "^127\.0\.0\.1\s+$h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done

if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe > /dev/null 2>&1 &)
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql < "$raiz/src/libHashingMono/dbphash.sql"
mysql -e "CREATE USER IF NOT EXISTS 'sa'@'%' IDENTIFIED BY '<password>';
  CREATE USER IF NOT EXISTS 'sa'@'localhost' IDENTIFIED BY '<password>';
  GRANT ALL ON dbphash.* TO 'sa'@'%'; GRANT ALL ON dbphash.* TO 'sa'@'localhost';"

export AWS_ENDPOINT_URL=http://127.0.0.1:4568 AWS_ACCESS_KEY_ID=S3RVER AWS_SECRET_ACCESS_KEY=S3RVER AWS_DEFAULT_REGION=us-east-1
datos=/var/lib/pvmpg-stubs
mkdir -p "$datos/s3"
escucha() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
esperar() { for i in $(seq 60); do escucha "$1" && return; sleep 0.5; done; echo "no arranca el puerto $1"; exit 1; }

if ! escucha 4568; then
  [ -d "$aqui/node_modules/s3rver" ] || npm install --prefix "$aqui" --no-audit --no-fund >/dev/null
  setsid nohup "$aqui/node_modules/.bin/s3rver" -d "$datos/s3" -a 127.0.0.1 -p 4568 -s \
    --configure-bucket videoteca.example --configure-bucket sarv > "$datos/s3rver.log" 2>&1 &
  esperar 4568
fi
if ! escucha 80; then
  setsid nohup /usr/bin/python3 "$aqui/servicios.py" "$datos/health.log" > "$datos/servicios.log" 2>&1 &
  esperar 80
fi

tls="$datos/tls"
if [ ! -f "$tls/smtp.crt" ]; then
  mkdir -p "$tls"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=CA local de pruebas" \
    -keyout "$tls/ca.key" -out "$tls/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=smtp.gmail.com" -keyout "$tls/smtp.key" -out "$tls/smtp.csr" 2>/dev/null
  printf 'subjectAltName=DNS:smtp.gmail.com\n' > "$tls/ext.cnf"
  openssl x509 -req -in "$tls/smtp.csr" -CA "$tls/ca.crt" -CAkey "$tls/ca.key" -CAcreateserial -days 3650 \
    -extfile "$tls/ext.cnf" -out "$tls/smtp.crt" 2>/dev/null
fi
cert-sync --user "$tls/ca.crt" >/dev/null
if ! escucha 587; then
  setsid nohup /usr/bin/python3 "$aqui/correo.py" "$datos/correos" "$tls/smtp.crt" "$tls/smtp.key" > "$datos/correo.log" 2>&1 &
  esperar 587
fi

if [ $# -gt 0 ]; then exec "$@"; fi
