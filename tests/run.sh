#!/bin/bash
# Builds everything and runs every test project under Mono (xunit 2.9.3 console runner).
# Tests that need the database use the SQL Server stand-in on 127.0.0.1:14330 started here;
# the site tests use the site started by ./start.sh.
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Site_Interface.slnx -v q -nologo || exit 1
dotnet build -c Release stubs/SqlServer -v q -nologo || exit 1
dotnet build -c Release stubs/Clouds -v q -nologo || exit 1
DB=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 14330 005_SiteInterface/src/App_Data/schema.sql "$DB" > "$DB/stand-in.log" 2>&1 &
SQLPID=$!
trap 'kill $SQLPID 2>/dev/null; rm -rf "$DB"; [ -x start.sh ] && ./start.sh stop' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.2; done
if [ -x start.sh ]; then ./start.sh || exit 1; fi
# as a terminal's first contact: the site's first terminal listing adds the columns it needs to a fresh database (DAL.cache.IniSql)
curl -s -o /dev/null -d '{"sn":"-"}' http://127.0.0.1:${SITE_PORT:-8080}/DevService/GetRequest.ashx
RUNNER=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
pass=0; fail=0; rc=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  out=$(timeout 600 mono "$RUNNER" "$dll" -noshadow 2>&1); r=$?
  # Mono can hang unloading the runner's test domain once the tests are done (its timer thread aborted mid-sort):
  # such an assembly runs once more
  [ $r -eq 124 ] && { out=$(timeout 600 mono "$RUNNER" "$dll" -noshadow 2>&1); r=$?; }
  echo "$out"
  [ $r -ne 0 ] && rc=1
  t=$(echo "$out" | grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' | tail -1)
  n=$(echo "$t" | sed -E 's/Total: ([0-9]+).*/\1/'); f=$(echo "$t" | sed -E 's/.*Failed: ([0-9]+)/\1/')
  [ -z "$n" ] && { rc=1; continue; }
  pass=$((pass + n - f)); fail=$((fail + f))
done
echo "$pass passed, $fail failed"
exit $rc
