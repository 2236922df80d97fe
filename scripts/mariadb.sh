#!/usr/bin/env bash
# Installs MariaDB from Debian when missing, starts it on 127.0.0.1 with its data in a folder of its own
# (DRAVEREN_DATA, default .mariadb/ in the checkout) and creates the database and user that DRAVEREN_DB
# names. Safe to run twice.
set -e
DB="${DRAVEREN_DB:-Server=127.0.0.1;Port=3306;Database=draveren;User ID=draveren;Password=draveren}"
get() { echo "$DB" | tr ';' '\n' | grep -i "^$1=" | head -1 | cut -d= -f2-; }
PORT=$(get Port); PORT=${PORT:-3306}
NAME=$(get Database); USER=$(get "User ID"); PASS=$(get Password)
DATA="${DRAVEREN_DATA:-$(cd "$(dirname "$0")/.." && pwd)/.mariadb}"
SOCK="$DATA/mysqld.sock"

if [ ! -x /usr/sbin/mariadbd ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q mariadb-server >/dev/null
  # The package may start Debian's own server on the same port: this script runs its own.
  service mariadb stop >/dev/null 2>&1 || true
fi

if ! mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$DATA/mysql" ]; then
    mkdir -p "$DATA"
    mariadb-install-db --datadir="$DATA" --user=root >/dev/null
  fi
  nohup setsid /usr/sbin/mariadbd --datadir="$DATA" --socket="$SOCK" --pid-file="$DATA/mysqld.pid" \
    --port="$PORT" --bind-address=127.0.0.1 --user=root --log-error="$DATA/error.log" >/dev/null 2>&1 &
  for i in $(seq 60); do
    mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 || { tail -20 "$DATA/error.log"; exit 1; }
fi

mariadb --socket="$SOCK" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$NAME\`;
CREATE USER IF NOT EXISTS '$USER'@'127.0.0.1' IDENTIFIED BY '$PASS';
CREATE USER IF NOT EXISTS '$USER'@'localhost' IDENTIFIED BY '$PASS';
GRANT ALL ON \`$NAME\`.* TO '$USER'@'127.0.0.1', '$USER'@'localhost';
GRANT ALL ON \`draveren%\`.* TO '$USER'@'127.0.0.1', '$USER'@'localhost';
SQL
echo "MariaDB ready on 127.0.0.1:$PORT, database $NAME"
