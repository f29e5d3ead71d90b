#!/usr/bin/env bash
# Builds the wizard and runs its tests against a MariaDB server (127.0.0.1:3306) and a pure-ftpd
# server (127.0.0.1:2121) started here for the run, and stops both afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
command -v mariadbd >/dev/null || missing+=(mariadb-server)
command -v pure-ftpd >/dev/null || missing+=(pure-ftpd)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

export WPU_DB_HOST=127.0.0.1 WPU_DB_USER=wputest WPU_DB_PASSWORD=wputest-db-pass
export WPU_FTP_HOST=ftp://127.0.0.1:2121 WPU_FTP_USER=wputest WPU_FTP_PASSWORD=wputest-ftp-pass

work=$(mktemp -d)
chmod 755 "$work"
export WPU_FTP_ROOT="$work/ftp"
pids=()
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
    rm -rf "$work"
}
trap cleanup EXIT

# MariaDB in a fresh data folder, with the test account for TCP and for localhost (the
# anonymous localhost account that mariadb-install-db leaves would otherwise match first).
mariadb-install-db --no-defaults --user=root --datadir="$work/db" >/dev/null
mariadbd --no-defaults --user=root --datadir="$work/db" --socket="$work/db.sock" \
    --bind-address=127.0.0.1 --port=3306 --log-error="$work/db.log" &
pids+=($!)
for _ in $(seq 60); do mariadb-admin --socket="$work/db.sock" ping >/dev/null 2>&1 && break; sleep 1; done
mariadb --socket="$work/db.sock" -u root <<SQL
CREATE USER '$WPU_DB_USER'@'%' IDENTIFIED BY '$WPU_DB_PASSWORD';
CREATE USER '$WPU_DB_USER'@'localhost' IDENTIFIED BY '$WPU_DB_PASSWORD';
GRANT ALL ON *.* TO '$WPU_DB_USER'@'%' WITH GRANT OPTION;
GRANT ALL ON *.* TO '$WPU_DB_USER'@'localhost' WITH GRANT OPTION;
SQL

# pure-ftpd for a system user whose home, a fresh folder, is the FTP root.
id "$WPU_FTP_USER" >/dev/null 2>&1 || useradd -M -s /bin/sh "$WPU_FTP_USER"
usermod -d "$WPU_FTP_ROOT" "$WPU_FTP_USER"
echo "$WPU_FTP_USER:$WPU_FTP_PASSWORD" | chpasswd
install -d -o "$WPU_FTP_USER" "$WPU_FTP_ROOT"
pure-ftpd -l unix -S 127.0.0.1,2121 -E -A -j &
pids+=($!)
for _ in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null && break; sleep 1; done

dotnet build WordPressUploader.slnx
dotnet test WordPressUploader.slnx --no-build
