#!/usr/bin/env bash
# 全体をビルドし、Mono と Xvfb の上で xunit のテストを実行する
# 最後に "N passed, N failed" を出力する
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build ActivitySchedule.sln -c Release -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# 設定・ログ・CSVはテスト用のフォルダに置く
export XDG_DATA_HOME="$(mktemp -d)/share"
result=tests/bin/result.xml
rm -f "$result"
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -noappdomain -parallel none -xml "$result" "$@"
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
    passed, failed, errors = int(a.get("passed")), int(a.get("failed")), int(a.get("errors", "0"))
except Exception:
    passed, failed, errors = 0, 1, 1
print(f"{passed} passed, {failed + errors} failed")
sys.exit(1 if failed + errors or not passed else 0)
PY
