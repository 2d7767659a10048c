#!/usr/bin/env bash
# Builds every part, stand-in and test project, then runs all tests under Mono inside a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Each plug-in handler watches its folder, and the tests start many hosts: past the per-user limit of
# inotify instances (128 by default) Mono falls back to a watcher that reports wrong paths.
[ "$(cat /proc/sys/fs/inotify/max_user_instances)" -ge 1024 ] || sysctl -qw fs.inotify.max_user_instances=1024 || true
dotnet build BackEnd.slnx -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The tests run on a new, empty profile (ApplicationData, user.config, stores), so that nothing an earlier run
# left behind can make a test pass or hang; the build and the package cache keep the user's.
profile="$(mktemp -d)"
set +e
env -u XDG_CONFIG_HOME -u XDG_DATA_HOME HOME="$profile" xvfb-run -a mono "$runner" tests/bin/Debug/BackEnd.Tests.dll -noshadow -parallel none "$@" | tee /tmp/backend-tests.log
rc=${PIPESTATUS[0]}
rm -rf "$profile"
set -e
# The plain closing line: N passed, N failed.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/tests: \1 \3 \4 \2/p' /tmp/backend-tests.log | tail -1 |
  awk '{print $1, $2-$3-$4, "passed,", $3+$5, "failed, " $4, "skipped"}'
exit $rc
