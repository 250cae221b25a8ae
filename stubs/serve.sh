#!/usr/bin/env bash
# Stand-in for the maker's server, which can't be had: serves the static files in stubs/server/
# (addons.json, the add-on archives and version.txt) on 127.0.0.1:5080.
cd "$(dirname "$0")/server" && exec python3 -m http.server 5080 --bind 127.0.0.1
