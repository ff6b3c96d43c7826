#!/usr/bin/env bash
# Builds everything, starts the stand-ins (SQL Server on 127.0.0.1:1433 with a fresh data folder,
# libwininet.so, a Windows sign-in for NTLM), runs the tests (bash run.sh test) or the example
# (bash run.sh example), and stops the stand-ins again.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p tests/bin/Debug/net48/C:/ACI8000 example/bin/Debug/net48/C:/ACI8000
dotnet build Dravidor.Otomasyon.Data.sln -nologo -v q
gcc -shared -fPIC -o stubs/wininet/libwininet.so stubs/wininet/wininet.c
export LD_LIBRARY_PATH="$PWD/stubs/wininet${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export NTLM_USER_FILE="$(mktemp)"
echo "WORKGROUP:$(id -un):ornek" > "$NTLM_USER_FILE"
data="$(mktemp -d)"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$data" db/DRAVIDOR_TEST.sql &
server=$!
trap 'kill $server; rm -rf "$data" "$NTLM_USER_FILE"' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
case "${1:-test}" in
    test) dotnet test tests --no-build ;;
    example) cd example/bin/Debug/net48 && mono Dravidor.Otomasyon.Data.Example.exe ;;
esac
