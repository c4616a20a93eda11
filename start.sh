#!/usr/bin/env bash
# 启动星河实验室预约后台：编译，然后启动 SQL Server 替身、SimSimi 替身、fastcgi-mono-server4 与 nginx（http://127.0.0.1:8080）。
# SQL Server 替身的数据库文件：GALVIVIO_DB，默认 App_Data/GalviVio.db。Ctrl+C 或 TERM 停止它启动的全部进程。
set -eu
cd "$(dirname "$0")"
root=$PWD
app=$root/src/GalviVio/GalviVio
db=${GALVIVIO_DB:-$app/App_Data/GalviVio.db}
mkdir -p .run
dotnet build "$app/GalviVio.csproj" -nologo -v q
dotnet build stubs/SqlServer -nologo -v q
dotnet build stubs/SimSimi -nologo -v q
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$db" "$app/App_Data/GalviVio.sql" &
dotnet stubs/SimSimi/bin/Debug/net10.0/SimSimi.dll &
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 &
nginx -p "$root/.run" -c "$root/nginx.conf" -e stderr -g "daemon off;" &
echo "GalviVio: http://127.0.0.1:8080"
wait
