#!/usr/bin/env bash
# A throwaway Active Directory domain controller (Samba, from Debian's packages) on loopback,
# for the directory library's tests and example.
#   bash scripts/dc.sh start        provisions and starts it; prints the settings as export lines
#   bash scripts/dc.sh stop         stops it and removes its folder
#   bash scripts/dc.sh run CMD...   starts it, runs CMD with its settings, stops it
set -euo pipefail

DIR="${TMPDIR:-/tmp}/security-dc"
REALM=CORP.EXAMPLE.COM
PASSWORD='Adm1n-Pa55word!'

log() { echo "dc: $*" >&2; }

settings() {
    cat <<END
export AD_SERVER=127.0.0.1
export AD_PORT=389
export AD_DOMAIN=corp.example.com
export AD_USERNAME=Administrator@corp.example.com
export AD_PASSWORD='$PASSWORD'
export AD_CONTAINER=DC=corp,DC=example,DC=com
export LDAPTLS_REQCERT=never
export KRB5_CONFIG=$DIR/krb5.conf
export KRB5CCNAME=FILE:$DIR/krb5cc
END
}

stop() {
    if [ -f "$DIR/samba.pid" ]; then
        kill "$(cat "$DIR/samba.pid")" 2>/dev/null || true
        sleep 1
    fi
    rm -rf "$DIR"
}

wait_port() {
    for _ in $(seq 60); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 1
    done
    log "port $1 does not answer"; return 1
}

start() {
    local missing=""
    for p in samba samba-ad-dc krb5-user libsasl2-modules-gssapi-mit; do
        dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
    done
    if [ -n "$missing" ]; then
        log "installing$missing"
        apt-get update -qq >&2
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >&2
    fi

    stop
    mkdir -p "$DIR"
    log "provisioning $REALM in $DIR"
    samba-tool domain provision --realm=$REALM --domain=CORP --host-name=dc1 --server-role=dc \
        --dns-backend=NONE --adminpass="$PASSWORD" --targetdir="$DIR" \
        --option='interfaces=lo' --option='bind interfaces only=yes' >"$DIR/provision.log" 2>&1
    sed -i '/^\[global\]/a \\tldap server require strong auth = no' "$DIR/etc/smb.conf"
    cat >"$DIR/krb5.conf" <<END
[libdefaults]
    default_realm = $REALM
    dns_lookup_kdc = false
    dns_lookup_realm = false
    rdns = false
[realms]
    $REALM = {
        kdc = 127.0.0.1
    }
END
    local sam="-H $DIR/private/sam.ldb"
    # libldap names a server on loopback by this machine's own name when it asks for a ticket.
    for name in $(printf '%s\n' localhost "$(hostname)" "$(hostname -f 2>/dev/null || hostname)" | sort -u); do
        samba-tool spn add "ldap/$name" 'DC1$' $sam >&2
    done
    # What the jobs read: each list holds more than one item.
    samba-tool ou create OU=Staff,DC=corp,DC=example,DC=com $sam >&2
    samba-tool ou create OU=Sales,DC=corp,DC=example,DC=com $sam >&2
    samba-tool user create jdoe 'Jd0e-Pa55word!' --given-name=John --surname=Doe \
        --mail-address=jdoe@corp.example.com --department=IT --userou=OU=Staff $sam >&2
    samba-tool user create asmith 'A5mith-Pa55word!' --given-name=Anna --surname=Smith \
        --userou=OU=Staff $sam >&2
    samba-tool computer create PC1 $sam >&2
    samba-tool computer create PC2 --computerou=OU=Sales $sam >&2
    samba-tool group add Engineers $sam >&2
    samba-tool group add Marketing $sam >&2

    setsid samba -i -M single -s "$DIR/etc/smb.conf" >"$DIR/samba.log" 2>&1 < /dev/null &
    echo $! >"$DIR/samba.pid"
    wait_port 389
    wait_port 636
    log "started"
    settings
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    run)
        shift
        trap stop EXIT
        settings=$(start)
        eval "$settings"
        "$@"
        ;;
    *) echo "usage: $0 start|stop|run CMD..." >&2; exit 2 ;;
esac
