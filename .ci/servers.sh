#!/bin/bash
# Local FTP/FTPS (vsftpd, explicit TLS, port 21) and SFTP (OpenSSH, port 22) servers for the
# FtpManager tests, on 127.0.0.1 only. Runs as root; starts the daemons directly (no systemd).
#   bash .ci/servers.sh start   install if missing, set up, start, print the settings
#   bash .ci/servers.sh stop    stop the daemons started by start
# Both are harmless to repeat. Everything generated lives in $DIR. Each start resets the test
# user's folders to: upload/photos, upload/videos, docs (home /home/ensttest, "/" over FTP), and
# leaves a second SFTP user's home (/home/ensttest-empty, same password) without folders.
set -euo pipefail

DIR=${ENST_SERVERS_DIR:-/tmp/enst-servers}
TEST_USER=ensttest
TEST_PASS=ensttest-pass
EMPTY_USER=ensttest-empty
PASV_MIN=40000
PASV_MAX=40009

# True if something answers on 127.0.0.1:$1.
port_open() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

# True if the pid in file $1 is a running process.
running() {
    [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null
}

wait_port() {
    for _ in $(seq 1 50); do
        port_open "$1" && return 0
        sleep 0.2
    done
    echo "servers.sh: nothing answers on 127.0.0.1:$1" >&2
    return 1
}

install_packages() {
    local missing=()
    command -v vsftpd >/dev/null || [ -x /usr/sbin/vsftpd ] || missing+=(vsftpd)
    [ -x /usr/sbin/sshd ] || missing+=(openssh-server)
    command -v openssl >/dev/null || missing+=(openssl)
    [ ${#missing[@]} -eq 0 ] && return 0

    # Keep the packages' own init scripts from starting the daemons with their default
    # configuration (on all addresses) while installing.
    local policy_added=no
    if [ ! -e /usr/sbin/policy-rc.d ]; then
        printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d
        chmod 755 /usr/sbin/policy-rc.d
        policy_added=yes
    fi
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
    [ $policy_added = yes ] && rm -f /usr/sbin/policy-rc.d
    return 0
}

setup_user() {
    id "$TEST_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$TEST_USER"
    echo "$TEST_USER:$TEST_PASS" | chpasswd
    local home
    home=$(getent passwd "$TEST_USER" | cut -d: -f6)
    # Folders made by earlier runs are dropped, so every start gives the same listing.
    find "${home:?}" -mindepth 1 -maxdepth 1 ! -name '.*' -exec rm -rf {} +
    mkdir -p "$home/upload/photos" "$home/upload/videos" "$home/docs"
    chown -R "$TEST_USER:$TEST_USER" "$home/upload" "$home/docs"
    id "$EMPTY_USER" >/dev/null 2>&1 || useradd -m -s /bin/bash "$EMPTY_USER"
    echo "$EMPTY_USER:$TEST_PASS" | chpasswd
    home=$(getent passwd "$EMPTY_USER" | cut -d: -f6)
    find "${home:?}" -mindepth 1 -maxdepth 1 ! -name '.*' -exec rm -rf {} +
}

setup_files() {
    mkdir -p "$DIR"
    if [ ! -f "$DIR/cert.pem" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
            -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
            -keyout "$DIR/key.pem" -out "$DIR/cert.pem" 2>/dev/null
        chmod 600 "$DIR/key.pem"
    fi
    [ -f "$DIR/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N "" -f "$DIR/ssh_host_ed25519_key"
    mkdir -p /var/run/vsftpd/empty /run/sshd

    # Users are kept in their home (chroot), so "/" over FTP is the home folder. TLS is offered
    # but not forced, so plain FTP works on the same port.
    cat > "$DIR/vsftpd.conf" <<EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=21
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_min_port=$PASV_MIN
pasv_max_port=$PASV_MAX
port_enable=YES
connect_from_port_20=NO
ssl_enable=YES
allow_anon_ssl=NO
force_local_data_ssl=NO
force_local_logins_ssl=NO
require_ssl_reuse=NO
rsa_cert_file=$DIR/cert.pem
rsa_private_key_file=$DIR/key.pem
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
seccomp_sandbox=NO
xferlog_enable=NO
EOF

    cat > "$DIR/sshd_config" <<EOF
Port 22
ListenAddress 127.0.0.1
HostKey $DIR/ssh_host_ed25519_key
PidFile $DIR/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers $TEST_USER $EMPTY_USER
Subsystem sftp internal-sftp
EOF
}

start() {
    install_packages
    setup_user
    setup_files

    if ! running "$DIR/vsftpd.pid"; then
        if port_open 21; then
            echo "servers.sh: port 21 is taken by another program" >&2
            exit 1
        fi
        setsid /usr/sbin/vsftpd "$DIR/vsftpd.conf" > "$DIR/vsftpd.log" 2>&1 < /dev/null &
        echo $! > "$DIR/vsftpd.pid"
    fi
    if ! running "$DIR/sshd.pid"; then
        if port_open 22; then
            echo "servers.sh: port 22 is taken by another program" >&2
            exit 1
        fi
        /usr/sbin/sshd -f "$DIR/sshd_config" -E "$DIR/sshd.log"
    fi
    wait_port 21
    wait_port 22

    echo "FTP_HOST=127.0.0.1"
    echo "FTP_PORT=21"
    echo "SFTP_PORT=22"
    echo "TEST_USER=$TEST_USER"
    echo "TEST_PASS=$TEST_PASS"
    echo "FTPS_CERT=$DIR/cert.pem"
    echo "SFTP_FINGERPRINT=$(ssh-keygen -lf "$DIR/ssh_host_ed25519_key.pub" | cut -d' ' -f2)"
}

stop() {
    local name pid
    for name in vsftpd sshd; do
        if running "$DIR/$name.pid"; then
            pid=$(cat "$DIR/$name.pid")
            kill "$pid"
            for _ in $(seq 1 25); do
                kill -0 "$pid" 2>/dev/null || break
                sleep 0.2
            done
        fi
        rm -f "$DIR/$name.pid"
    done
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
