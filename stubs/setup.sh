#!/bin/bash
# Stand-in for a player's PC and the network: builds the stand-in game, patch installer and
# patch server, writes the registry entries of an installed game and online-services client,
# points patches.example and downloads.example at this machine with a trusted certificate,
# fills the served folder and starts the server. Run as root; safe to run again.
set -e

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
OUT="$HERE/out"
GAME="$OUT/game"
SC="$OUT/socialclub"
WWW="$OUT/www"
CERTS="$OUT/certs"
PFX_PASSWORD="standin"
HOSTS="patches.example downloads.example"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1

# Runs a command quietly; shows its output only when it fails.
quiet() {
    local log="$OUT/last-command.log"
    if ! "$@" > "$log" 2>&1; then
        cat "$log" >&2
        echo "setup.sh: failed: $*" >&2
        exit 1
    fi
}

# Builds a program only when its source is newer, and copies a file only when it differs, so a
# second run changes nothing (the patch hashes stay the same).
build() {
    if [ "$HERE/$1.cs" -nt "$OUT/$1.exe" ]; then
        quiet mcs -out:"$OUT/$1.exe" "$HERE/$1.cs"
    fi
}

copy() {
    cmp -s "$1" "$2" || cp "$1" "$2"
}

server_answers() {
    curl -sf -o /dev/null --max-time 5 "http://patches.example/prod/lan/launcher_version.xml" &&
    curl -sf -o /dev/null --max-time 5 "https://patches.example/prod/lan/launcher_version.xml"
}

mkdir -p "$OUT" "$GAME" "$SC" "$CERTS"

# a. The three small programs.
build Game
build Installer
build SetRegistry

# b. The installed game and online-services client, as the registry describes them.
copy "$OUT/Game.exe" "$GAME/LANoire.exe"
copy "$OUT/Game.exe" "$GAME/LANLauncher.exe"
quiet mono "$OUT/SetRegistry.exe" 'HKEY_LOCAL_MACHINE\SOFTWARE\Solvitra Games\L.A. Noire' InstallDir "$GAME"
quiet mono "$OUT/SetRegistry.exe" 'HKEY_LOCAL_MACHINE\SOFTWARE\Solvitra Games\Solvitra Games Social Club' InstallFolder "$SC"
quiet mono "$OUT/SetRegistry.exe" 'HKEY_LOCAL_MACHINE\SOFTWARE\Solvitra Games\Solvitra Games Social Club' Version "1.0.0.0"

# c. The server names.
if ! grep -qw 'patches\.example' /etc/hosts || ! grep -qw 'downloads\.example' /etc/hosts; then
    echo "127.0.0.1 $HOSTS" >> /etc/hosts
fi

# d. A CA and a server certificate signed by it, made once; the CA is trusted system-wide
#    and by Mono.
if [ ! -f "$CERTS/server.pfx" ]; then
    quiet openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
        -keyout "$CERTS/ca.key" -out "$CERTS/ca.crt" -subj "/CN=Stand-in Patch Server CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign"
    quiet openssl req -new -newkey rsa:2048 -nodes -sha256 \
        -keyout "$CERTS/server.key" -out "$CERTS/server.csr" -subj "/CN=patches.example"
    printf '%s\n' "basicConstraints=CA:FALSE" "keyUsage=critical,digitalSignature,keyEncipherment" \
        "extendedKeyUsage=serverAuth" "subjectAltName=DNS:patches.example,DNS:downloads.example" \
        > "$CERTS/server.ext"
    quiet openssl x509 -req -sha256 -days 825 -in "$CERTS/server.csr" \
        -CA "$CERTS/ca.crt" -CAkey "$CERTS/ca.key" -CAcreateserial \
        -extfile "$CERTS/server.ext" -out "$CERTS/server.crt"
    quiet openssl pkcs12 -export -in "$CERTS/server.crt" -inkey "$CERTS/server.key" \
        -out "$CERTS/server.pfx" -passout "pass:$PFX_PASSWORD"
fi
SYSTEM_CA=/usr/local/share/ca-certificates/standin-patch-server-ca.crt
if ! cmp -s "$CERTS/ca.crt" "$SYSTEM_CA"; then
    cp "$CERTS/ca.crt" "$SYSTEM_CA"
    quiet update-ca-certificates
    # Mono keeps its own store; Debian's hook usually syncs it, this makes sure.
    quiet cert-sync /etc/ssl/certs/ca-certificates.crt
fi

# e. The served folder: version lists and stand-in installers.
mkdir -p "$WWW/prod/lan" "$WWW/prod/socialclub" "$WWW/dlc"
copy "$OUT/Installer.exe" "$WWW/prod/socialclub/sc_installer.exe"
copy "$OUT/Installer.exe" "$WWW/prod/lan/lanoire_patch.exe"
copy "$OUT/Installer.exe" "$WWW/dlc/standin-dlc"
GAME_PATCH_SHA1="$(openssl dgst -sha1 -binary "$WWW/prod/lan/lanoire_patch.exe" | base64)"

cat > "$WWW/prod/lan/launcher_version.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<SolvitraPatches>
  <Skus>
    <Sku id="russian">
      <Releases>
        <Release version="1.0.0.0">
          <Patch endVersion="1.0.0.0" patchFile="http://patches.example/prod/lan/launcher_patch.exe" localFileName="launcher_patch.exe" patchType="optional" />
        </Release>
      </Releases>
    </Sku>
  </Skus>
</SolvitraPatches>
EOF

cat > "$WWW/prod/socialclub/sc_installer_version.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<socialclub>
  <version>
    <current_version>1.0.1.0</current_version>
    <url>http://patches.example/prod/socialclub/sc_installer.exe</url>
    <filename>sc_installer.exe</filename>
  </version>
</socialclub>
EOF

cat > "$WWW/prod/lan/lanoire_version.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<SolvitraPatches>
  <Skus>
    <Sku id="russian">
      <Releases>
        <Release version="1.0.2675.0">
          <Patch endVersion="1.0.2675.0" patchFile="https://patches.example/prod/lan/lanoire_patch.exe" localFileName="lanoire_patch.exe" commandlineArguments="/silent" patchType="mandatory" SHA1Hash="$GAME_PATCH_SHA1" />
        </Release>
      </Releases>
    </Sku>
  </Skus>
</SolvitraPatches>
EOF

# f. The server, started once.
if server_answers; then
    echo "setup.sh: stand-ins ready; patch server already running."
    exit 0
fi
for port in 80 443; do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "setup.sh: port $port is taken by another program; stop it first." >&2
        exit 1
    fi
done
quiet dotnet build "$HERE/PatchServer/PatchServer.csproj" -c Release --artifacts-path "$OUT/PatchServer"
setsid nohup dotnet "$OUT/PatchServer/bin/PatchServer/release/PatchServer.dll" \
    "$WWW" "$CERTS/server.pfx" "$PFX_PASSWORD" >> "$OUT/server.log" 2>&1 < /dev/null &
echo $! > "$OUT/server.pid"
for _ in $(seq 30); do
    if server_answers; then
        echo "setup.sh: stand-ins ready; patch server started (pid $(cat "$OUT/server.pid"), log stubs/out/server.log)."
        exit 0
    fi
    sleep 1
done
echo "setup.sh: the patch server did not answer within 30 s; see $OUT/server.log" >&2
tail -n 20 "$OUT/server.log" >&2
exit 1
