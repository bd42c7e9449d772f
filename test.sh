#!/usr/bin/env bash
# Builds the program and runs its tests under Xvfb, against MariaDB, PostgreSQL and the
# SQL Server stand-in (stubs/tds_server.py), each started here on 127.0.0.1 and stopped at the end.
# Installs what is missing from Debian's packages; run as root on Debian 12.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
command -v mono >/dev/null || missing+=(mono-devel)
command -v xvfb-run >/dev/null || missing+=(xvfb)
command -v mariadbd >/dev/null || missing+=(mariadb-server)
[ -x /usr/lib/postgresql/15/bin/initdb ] || missing+=(postgresql)
dpkg -s libsqlite3-0 >/dev/null 2>&1 || missing+=(libsqlite3-0)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

export DBHG_MYSQL_HOST=127.0.0.1 DBHG_MYSQL_PORT=33306 DBHG_MYSQL_USER=dbhealth DBHG_MYSQL_PASSWORD=mysql-test-pw
export DBHG_PG_HOST=127.0.0.1 DBHG_PG_PORT=54329 DBHG_PG_USER=dbhealth DBHG_PG_PASSWORD=pg-test-pw
export DBHG_MSSQL_HOST=127.0.0.1 DBHG_MSSQL_PORT=14330 DBHG_MSSQL_USER=sa DBHG_MSSQL_PASSWORD=mssql-test-pw
pg=/usr/lib/postgresql/15/bin
run=$(mktemp -d)
chmod 755 "$run"
pids=()
cleanup() {
  [ -f "$run/pg/postmaster.pid" ] && runuser -u postgres -- "$pg/pg_ctl" -D "$run/pg" -m fast stop >/dev/null || true
  [ ${#pids[@]} -gt 0 ] && kill "${pids[@]}" 2>/dev/null || true
  wait || true
  rm -rf "$run"
}
trap cleanup EXIT

wait_port() {
  for _ in $(seq 60); do (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done
  echo "nothing listens on port $1" >&2; return 1
}

mariadb-install-db --user=root --datadir="$run/mysql" >"$run/mysql-install.log" 2>&1
mariadbd --user=root --datadir="$run/mysql" --socket="$run/mysql.sock" --pid-file="$run/mysql.pid" \
  --port="$DBHG_MYSQL_PORT" --bind-address=127.0.0.1 --skip-name-resolve --log-error="$run/mysql.err" &
pids+=($!)
wait_port "$DBHG_MYSQL_PORT"
mariadb --socket="$run/mysql.sock" -uroot \
  -e "CREATE USER '$DBHG_MYSQL_USER'@'%' IDENTIFIED BY '$DBHG_MYSQL_PASSWORD';"

install -d -o postgres "$run/pg" "$run/pgrun"
echo "$DBHG_PG_PASSWORD" >"$run/pgrun/pw"
runuser -u postgres -- "$pg/initdb" -D "$run/pg" -U "$DBHG_PG_USER" --pwfile="$run/pgrun/pw" \
  --auth-local=trust --auth-host=scram-sha-256 >/dev/null
runuser -u postgres -- "$pg/pg_ctl" -D "$run/pg" -l "$run/pgrun/pg.log" -w \
  -o "-p $DBHG_PG_PORT -k $run/pgrun -c listen_addresses=127.0.0.1" start >/dev/null

python3 stubs/tds_server.py --port "$DBHG_MSSQL_PORT" --user "$DBHG_MSSQL_USER" --password "$DBHG_MSSQL_PASSWORD" &
pids+=($!)
wait_port "$DBHG_MSSQL_PORT"

xvfb-run -a dotnet test tests
