#!/usr/bin/env bash
# Arranca GRSalas: compila, arranca PostgreSQL (crea la base de datos y carga el esquema si faltan),
# fastcgi-mono-server4 y nginx en 127.0.0.1:8080. Ejecutarlo dos veces no hace daño.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
RAIZ=$(pwd)
SITE="$RAIZ/src/RALVAVEX.GRSalas/RALVAVEX.GRSalas.Site"
ESQUEMA="$RAIZ/src/RALVAVEX.GRSalas/RALVAVEX.GRSalas.BC/GRSalas.sql"
RUN="$RAIZ/.run"
PUERTO=${GRSALAS_PUERTO:-8080}
PUERTO_FASTCGI=${GRSALAS_PUERTO_FASTCGI:-9000}
mkdir -p "$RUN"

escucha() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# 1. Compilación
dotnet build "$SITE" -nologo -v q

# 2. Base de datos
if ! escucha 5432; then
  pg_ctlcluster 15 main start
  for i in $(seq 30); do escucha 5432 && break; sleep 1; done
fi
psql_pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt "$@"; }
if [ -z "$(psql_pg -c "select 1 from pg_roles where rolname='grsalas'")" ]; then
  psql_pg -c "create role grsalas login password 'grsalas'"
fi
if [ -z "$(psql_pg -c "select 1 from pg_database where datname='grsalas'")" ]; then
  psql_pg -c "create database grsalas owner grsalas"
  PGPASSWORD=grsalas psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U grsalas -d grsalas -f "$ESQUEMA"
fi

# 3. Servidor de la aplicación (Mono) y nginx
if ! escucha "$PUERTO_FASTCGI"; then
  setsid nohup fastcgi-mono-server4 /applications=/:"$SITE"/ /socket=tcp:127.0.0.1:"$PUERTO_FASTCGI" \
    >"$RUN/fastcgi.log" 2>&1 </dev/null &
  for i in $(seq 60); do escucha "$PUERTO_FASTCGI" && break; sleep 1; done
fi
if ! escucha "$PUERTO"; then
  mkdir -p "$RUN/nginx"
  cat >"$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx/body;
  proxy_temp_path $RUN/nginx/proxy;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  include /etc/nginx/mime.types;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$PUERTO;
    root $SITE;
    index Login.aspx;
    location / {
      fastcgi_pass 127.0.0.1:$PUERTO_FASTCGI;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$RUN/nginx.conf"
fi
echo "GRSalas: http://127.0.0.1:$PUERTO/Login.aspx"
