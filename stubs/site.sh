# Sourced by tests/run.sh and example/run.sh: start_site starts the stand-in (out/Site/Site.exe)
# on two free local ports and points http_proxy at it; stop_site ends it.
free_port() {
  local p
  while :; do
    p=$((20000 + RANDOM % 40000))
    (exec 3<>"/dev/tcp/127.0.0.1/$p") 2>/dev/null || { echo "$p"; return; }
  done
}
start_site() {
  SITE_PORT=$(free_port); HELPER_PORT=$(free_port)
  mono out/Site/Site.exe "$SITE_PORT" "$HELPER_PORT" > out/site.log 2>&1 &
  SITE_PID=$!
  for _ in $(seq 1 120); do
    grep -q listening out/site.log 2>/dev/null && break
    kill -0 "$SITE_PID" 2>/dev/null || { cat out/site.log; return 1; }
    sleep 0.5
  done
  export http_proxy=http://127.0.0.1:$SITE_PORT HELPER_PORT no_proxy=
}
stop_site() { kill "$SITE_PID" 2>/dev/null || true; }
