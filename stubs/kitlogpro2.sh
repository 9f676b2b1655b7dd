#!/usr/bin/env bash
# Stand-in for KitLog Pro 2.0, the host program that creates its database and records
# the path in HKLM\SOFTWARE\DorvoRio\CurrentDB (value "path"), where klconvert reads it.
# It makes a blank database from the schema with sqlite3 and records its path through
# Mono's Registry ($MONO_REGISTRY_PATH when set, else /etc/mono/registry).
# Usage: stubs/kitlogpro2.sh <database file>
set -euo pipefail
db=$(realpath -m "${1:?usage: $0 <database file>}")
sqlite3 -bail "$db" < "$(dirname "$0")/../src/VS_Source_Files/kitlog/kitlogpro.sql"
KLDB="$db" csharp -e 'var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DorvoRio\CurrentDB"); k.SetValue("path", Environment.GetEnvironmentVariable("KLDB")); k.Close();'
echo "KitLog Pro 2.0 database: $db"
