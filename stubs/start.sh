#!/usr/bin/env bash
# Arranca, si no corren ya, lo que el programa y las pruebas necesitan en esta maquina (como root):
# los nombres de host del codigo apuntados a 127.0.0.1 y MariaDB con la base dbphash.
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
