#!/usr/bin/env bash
# Lays the sample mail root (stand-in for the mail server's data: domain example.com, account demo,
# password "demo") into the given mail root. An existing domain folder is kept as it is; the mail
# folders Main, Drafts, Sent and Deleted are created when missing.
# Usage: lay.sh <target mail root>
set -euo pipefail
target=${1:?usage: lay.sh <target mail root>}
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$target"
[ -d "$target/example.com" ] || cp -R "$here/example.com" "$target/"
for f in Main Drafts Sent Deleted; do mkdir -p "$target/example.com/demo/$f"; done
