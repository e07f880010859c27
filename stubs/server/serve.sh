#!/usr/bin/env bash
# Stand-in for the game's update server (not rebuilt): packs the stand-in game (stubs/Game, built) so that it unpacks
# into the game folder as sgfs/sgfs.exe, writes version.json with the version given, and serves both on 127.0.0.1.
# Usage: serve.sh VERSION [PORT]   (the launcher's REMOTE_URL is then http://127.0.0.1:PORT/version.json)
set -euo pipefail
version=${1:?usage: serve.sh VERSION [PORT]}
port=${2:-8000}
game=$(cd "$(dirname "$0")/../Game/bin/Debug/net48" && pwd)/sgfs.exe
www=$(mktemp -d)
mkdir "$www/sgfs"
cp "$game" "$www/sgfs/"
(cd "$www" && 7z a -bd game-"$version".7z sgfs >/dev/null && rm -r sgfs)
echo "{\"version\": \"$version\", \"apkUrl\": \"http://127.0.0.1:$port/game-$version.7z\"}" > "$www/version.json"
cd "$www"
exec python3 -m http.server --bind 127.0.0.1 "$port"
