#!/usr/bin/env bash
# Installs what a new machine lacks, builds, runs the unit tests under Mono, serves the site with
# the tests' own pages beside it, and runs the browser tests.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/start.sh"

install
build
dotnet build tests/unit/ControlToolkitExtended.Tests.csproj -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console" -path '*/net472/xunit.console.exe' | head -n 1)
mono "$runner" tests/unit/bin/ControlToolkitExtended.Tests.dll -noshadow -parallel none

# The tests' pages are served beside the site only during the test run.
rm -rf "$SITE/tests"
cp -r tests/pages "$SITE/tests"
serve
trap 'stop; rm -rf "$SITE/tests"' EXIT
BASE_URL="http://127.0.0.1:$PORT" node --test --test-concurrency=1 tests/browser/
