#!/usr/bin/env bash
# Builds Common, Dal, the stand-ins, the example and the tests into out/, and puts the outside
# programs where PubliConfig looks for them (Tools\ beside the program): Debian's ffmpeg and curl,
# and the danmaku converter's stand-in.
set -euo pipefail
cd "$(dirname "$0")"
for p in tests/Tests.csproj example/Example.csproj stubs/Site/Site.csproj stubs/Danmu2Ass/Danmu2Ass.csproj; do
  name=$(basename "$(dirname "$p")")
  dotnet build "$p" -nologo -v q -c Release -o "out/$name" | grep -E "error|rror\(s\)" || true
  test -f "out/$name/$(sed -n 's:.*<AssemblyName>\(.*\)</AssemblyName>.*:\1:p' "$p").$(grep -q '<OutputType>Exe' "$p" && echo exe || echo dll)"
done
for d in out/tests out/example; do
  mkdir -p "$d/Tools"
  cp /usr/bin/ffmpeg "$d/Tools/ffmpeg.exe"
  cp /usr/bin/curl "$d/Tools/curl.exe"
  cp out/Danmu2Ass/danmu2ass.exe "$d/Tools/danmu2ass.exe"
done
# The xunit console runner sits beside the tests, so the tests' startup folder is their own.
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/*.* out/tests/
