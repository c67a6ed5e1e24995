#!/usr/bin/env bash
# Installs what is missing (Debian packages), builds every part with dotnet (the native stand-ins
# with gcc), and with the argument "test" runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

sudo=""; [ "$(id -u)" -eq 0 ] || sudo=sudo
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
command -v xauth >/dev/null || need+=(xauth)
command -v gcc >/dev/null || need+=(gcc libc6-dev)
command -v openssl >/dev/null || need+=(openssl)
command -v cupsd >/dev/null || need+=(cups)
if [ ${#need[@]} -gt 0 ]; then
  $sudo apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq --no-install-recommends "${need[@]}" >/dev/null
fi

dotnet build HP.slnx -nologo -v q

if [ "${1:-}" = test ]; then
  # CUPS, with the two print queues that the queue-list test expects.
  pgrep -x cupsd >/dev/null || $sudo cupsd
  for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
  for queue in HPTests-Queue-A HPTests-Queue-B; do $sudo lpadmin -p $queue -E -v socket://127.0.0.1:9100; done

  packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
  results=tests/bin/results.xml
  status=0
  xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/HPTests.dll -noshadow -xml "$results" || status=$?
  count() { sed -n "s/.*<assembly [^>]* $1=\"\([0-9]*\)\".*/\1/p" "$results"; }
  if [ -f "$results" ]; then
    echo "$(count passed) passed, $(( $(count failed) + $(count errors) )) failed"
  else
    echo "0 passed, 1 failed"; status=1
  fi
  exit $status
fi
