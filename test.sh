#!/usr/bin/env bash
# One command: installs what is missing (Mono, MariaDB), builds the stand-ins, the program and the
# tests, starts a private MariaDB on 127.0.0.1 with the shipped schema, runs the tests, stops it.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)

need=()
command -v mono >/dev/null 2>&1 || need+=(mono-devel)
command -v mariadbd >/dev/null 2>&1 || need+=(mariadb-server)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build tests/seltalor.Tests/seltalor.Tests.csproj -c Release -nologo -v q

# A private MariaDB with the shipped schema loaded; a schema that does not load fails the run.
work=$(mktemp -d /tmp/seltalor-test.XXXXXX)
port=${SELTALOR_TEST_PORT:-33999}
mariadb-install-db --no-defaults --datadir="$work/data" --auth-root-authentication-method=normal >/dev/null
mariadbd --no-defaults --datadir="$work/data" --socket="$work/sock" --port="$port" \
  --bind-address=127.0.0.1 --user=root --skip-log-bin >"$work/mariadb.log" 2>&1 &
dbpid=$!
trap 'kill $dbpid 2>/dev/null; wait $dbpid 2>/dev/null; rm -rf "$work"' EXIT
for _ in $(seq 1 60); do
  mariadb --no-defaults -S "$work/sock" -u root -e 'select 1' >/dev/null 2>&1 && break
  sleep 0.5
done
mariadb --no-defaults -S "$work/sock" -u root < src/Database/seltalor.sql
mariadb --no-defaults -S "$work/sock" -u root -e \
  "CREATE USER 'seltalor'@'127.0.0.1' IDENTIFIED BY 'seltalor'; GRANT ALL ON *.* TO 'seltalor'@'127.0.0.1';"

export SELTALOR_TEST_DB_PORT=$port MONO_IOMAP=all
pkgs=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: *//")
rc=0
mono "$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/seltalor.Tests/bin/Release/net48/seltalor.Tests.dll -noshadow -parallel none -xml "$work/results.xml" || rc=$?
python3 - "$work/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('Tests: %s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0)), a.get('skipped')))
PY
exit $rc
