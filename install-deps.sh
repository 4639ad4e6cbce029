#!/usr/bin/env bash
# Installs from Debian's packages what building, starting and testing need and the machine lacks.
set -euo pipefail
missing=""
for pair in mono-devel:mcs xvfb:xvfb-run xauth:xauth gcc:cc make:make trayer:trayer xdotool:xdotool; do
    command -v "${pair#*:}" >/dev/null 2>&1 || missing="$missing ${pair%%:*}"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi
