#!/bin/bash
# Serves src/ on http://127.0.0.1:8080 until stopped, with the SQL Server stand-in holding
# src/App_Data/SysBase.sql and the .sql files given; run from the project's root.
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
python3 stubs/sqlserver.py src/App_Data/SysBase.sql "$@" &
fastcgi-mono-server4 /applications=/:src/ /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf &
wait
