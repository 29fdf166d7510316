#!/bin/bash
# Builds the library and its tests, then runs the tests under Mono.
# Ends with a line "N passed, N failed"; exits non-zero when the build or a test fails.
set -o pipefail
cd "$(dirname "$0")"

# Debian packages the build and the tests need.
PACKAGES="mono-complete xvfb xauth libproj-dev gcc"
MISSING=""
for p in $PACKAGES; do
	dpkg -s "$p" >/dev/null 2>&1 || MISSING="$MISSING $p"
done
if [ -n "$MISSING" ]; then
	export DEBIAN_FRONTEND=noninteractive
	apt-get update -q && apt-get install -y -q $MISSING || exit 1
fi

export MONO_IOMAP=all
dotnet build tests/LORVETEC.Tests/LORVETEC.Tests.csproj -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
dotnet build example/LORVETEC.Example.csproj -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
dotnet build stubs/FeatureServer/FeatureServer.csproj -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
# The native stand-ins (stubs/*.c) and the ustation stand-in, beside LORVETEC.dll.
for D in tests/LORVETEC.Tests/bin/Release/net48 example/bin/Release/net48; do
	gcc -shared -fPIC -O2 -o "$D/libEvneZo.so" stubs/EvneZo.c -lm &&
	gcc -shared -fPIC -O2 -o "$D/libTcMgrInteropHelper.so" stubs/TcMgrInteropHelper.c -lproj -lm &&
	install -m 755 stubs/ustation.sh "$D/ustation.exe" || { echo "0 passed, 1 failed"; exit 1; }
done

OUT=tests/LORVETEC.Tests/bin/Release/net48
RUNNER=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
LOG=$(mktemp)
xvfb-run -a mono "$RUNNER" "$OUT/LORVETEC.Tests.dll" -noshadow -parallel none 2>&1 | tee "$LOG"
RC=${PIPESTATUS[0]}

SUMMARY=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$LOG" | tail -1)
TOTAL=$(echo "$SUMMARY" | sed -E 's/.*Total: ([0-9]+).*/\1/')
FAILED=$(echo "$SUMMARY" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
SKIPPED=$(echo "$SUMMARY" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
ERRORS=$(echo "$SUMMARY" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
rm -f "$LOG"
if [ -z "$SUMMARY" ]; then
	echo "0 passed, 1 failed"
	exit 1
fi
FAILED=$((FAILED + ERRORS))
echo "$((TOTAL - FAILED - SKIPPED)) passed, $FAILED failed"
[ "$RC" -eq 0 ] && [ "$FAILED" -eq 0 ]
