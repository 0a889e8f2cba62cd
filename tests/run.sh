#!/usr/bin/env bash
# Builds ToyBoxPatcher and runs it as a user would, on files made in a temporary folder.
# The build the checksum names is not shipped, so the patching checks use a second copy of
# src/Program.cs whose checksum constant is that of a file made here.
set -u
cd "$(dirname "$0")/.."
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0
check() { # check NAME COMMAND...: counts the check, and names it when COMMAND fails
    if "${@:2}"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
says() { grep -qxF "$1" <<<"$out"; }
changed() { [ "$(cmp -l "$tmp/in.dll" "$tmp/out.dll" | awk '{print $1, $3}')" = "$1" ]; }

head -c 300000 /dev/zero > "$tmp/in.dll"
sum=$(sha1sum "$tmp/in.dll" | cut -c1-40 | tr a-f A-F)
mkdir "$tmp/copy"
cp src/ToyBoxPatcher.csproj "$tmp/copy/"
sed "s/9900ED85AE18FCDFF3A131C78A05B48A294645FE/$sum/" src/Program.cs > "$tmp/copy/Program.cs"
dotnet build src -o "$tmp/real" -nologo -v q -clp:ErrorsOnly || exit 1
dotnet build "$tmp/copy" -o "$tmp/patcher" -nologo -v q -clp:ErrorsOnly || exit 1
real=$tmp/real/ToyBoxPatcher patcher=$tmp/patcher/ToyBoxPatcher

# usage
out=$("$real" "$tmp/in.dll")
check "usage line" says "usage: ToyBoxPatcher.exe <infile> <outfile>"

# patching
out=$("$patcher" "$tmp/in.dll" "$tmp/out.dll" loading)
check "loading prints success" says "Successfully patched file."
check "loading sets only byte 260018 to 0x19" changed "260019 31"
"$patcher" "$tmp/in.dll" "$tmp/out.dll" skipsplash >/dev/null
check "skipsplash sets 0x18" changed "260019 30"
"$patcher" "$tmp/in.dll" "$tmp/out.dll" skipsplash loading >/dev/null
check "loading wins over skipsplash" changed "260019 31"
"$patcher" "$tmp/in.dll" "$tmp/out.dll" >/dev/null
check "no option gives an exact copy" cmp -s "$tmp/in.dll" "$tmp/out.dll"

# refusals
out=$("$real" "$tmp/missing.dll" "$tmp/x.dll")
check "missing infile" says "Could not read infile"
out=$("$real" "$tmp/in.dll" "$tmp/wrong.dll" loading)
check "other checksum is refused" says "Wrong dll version"
check "refused file writes no outfile" [ ! -e "$tmp/wrong.dll" ]
out=$("$patcher" "$tmp/in.dll" "$tmp/no/such/folder/out.dll")
check "unwritable outfile" says "Could not write outfile"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
