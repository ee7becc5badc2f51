#!/usr/bin/env bash
# Builds every project of the solution into bin/; "./build.sh test" also runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Obvilix.sln -nologo -v q -clp:ErrorsOnly
if [ "${1:-}" = "test" ]; then
  runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
  # The tests share static state (resource managers, settings, ports), so each test folder's
  # namespace runs in its own xunit process, one after another. A run that ends without its
  # summary (Mono crashed or hung) is tried once more; failed tests are not.
  # The run puts the product's data folder, the IIS stand-in's configuration and Mono's certificate and
  # key stores (Mono's CommonApplicationData is /usr/share) back as it found them.
  kept=$(mktemp -d)
  places="/usr/share/Obvilix /usr/share/IIS /usr/share/.mono/keypairs /usr/share/.mono/certs $HOME/.config/.mono"
  for p in $places; do if [ -e "$p" ]; then mkdir -p "$kept$p"; cp -a "$p/." "$kept$p/"; fi; done
  restore() { for p in $places; do rm -rf "$p"; if [ -e "$kept$p" ]; then mkdir -p "$p"; cp -a "$kept$p/." "$p/"; fi; done; rm -rf "$kept"; }
  trap restore EXIT
  log=$(mktemp)
  failed=""
  for ns in $(sed -n 's/.*<Compile Include="\([^"\\]*\)\\\*\*\\\*\.cs".*/\1/p' tests/Obvilix.Tests/Obvilix.Tests.csproj \
      | while read -r dir; do grep -h '^namespace Obvilix\.Tests' tests/Obvilix.Tests/"$dir"/*.cs; done \
      | awk '{print $2}' | sort -u); do
    for attempt in 1 2; do
      echo "=== $ns"
      rc=0
      timeout 300 xvfb-run -a mono "$runner" bin/Obvilix.Tests.dll -parallel none -noshadow -namespace "$ns" 2>&1 | tee "$log" || rc=$?
      grep -q "Total: [0-9]*, Errors: 0, Failed: 0" "$log" && [ $rc = 0 ] && break
      if [ $attempt = 2 ] || { grep -q "Total: " "$log" && ! grep -q "Errors: 0, Failed: 0" "$log"; }; then
        failed="$failed $ns"; break
      fi
    done
  done
  rm -f "$log"
  if [ -n "$failed" ]; then echo "FAILED:$failed"; exit 1; fi
  echo "All test namespaces passed."
fi
