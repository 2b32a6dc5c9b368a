# Stand-in for Azure Table and Blob storage: the azurite emulator, installed from npm into .ci/node_modules
# (not committed) if missing, started in memory on 127.0.0.1 (its default ports) and stopped when the script
# that sources this one ends (.ci/run, stubs/TalmeRix.Headless/start). Telemetry is off: it would reach out of
# this machine and hold the process open for a minute after it is stopped.
if [ ! -x .ci/node_modules/.bin/azurite ]; then
  npm install --prefix .ci --no-save --no-audit --no-fund --loglevel=error azurite@3.37.0 >/dev/null
fi
.ci/node_modules/.bin/azurite --inMemoryPersistence --skipApiVersionCheck --silent --loose --disableTelemetry \
  --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 &
azurite_pid=$!
trap 'kill $azurite_pid 2>/dev/null; wait $azurite_pid 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do
  (exec 3<>/dev/tcp/127.0.0.1/10002) 2>/dev/null && break
  sleep 0.5
done
