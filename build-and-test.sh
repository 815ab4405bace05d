#!/bin/bash
# Builds every part of Back end (BackEnd.sln) and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln -c Release -nologo -v q -clp:ErrorsOnly
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/BackEnd.Tests.dll -noshadow -parallel none -xml tests/bin/Release/results.xml
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse("tests/bin/Release/results.xml").getroot().find("assembly")
print(f"{int(a.get('passed', 0))} passed, {int(a.get('failed', 0))} failed, {int(a.get('skipped', 0))} skipped")
PY
