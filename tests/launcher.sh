#!/bin/bash
# Starts the built Launcher.exe in fresh folders and reads its error box through the clipboard.
# Run under X: xvfb-run -a bash tests/launcher.sh
exe=$(cd "$(dirname "$0")/.." && pwd)/bin/Debug/net48/Launcher.exe
caption="Magica Ride 简体+免转区补丁"
passed=0 failed=0

# run_case NAME MESSAGE FILE-NOT-WRITTEN [ARGS...], run in the current folder
run_case() {
  local name=$1 msg=$2 absent=$3 win text="" rc i; shift 3
  cp "$exe" .
  MONO_IOMAP=all timeout 60 mono Launcher.exe "$@" & local pid=$!
  win=$(timeout 30 xdotool search --sync --name "^Magica Ride")
  for i in 1 2 3 4 5 6 7 8 9 10; do
    [ -n "$win" ] || break
    xdotool key --window "$win" ctrl+c 2>/dev/null; sleep 0.5
    text=$(timeout 5 xclip -o -selection clipboard 2>/dev/null)
    [[ $text == *"$msg"* ]] && break
  done
  [ -n "$win" ] && xdotool key --window "$win" Return 2>/dev/null
  wait $pid; rc=$?
  if [[ $text == *"$caption"* && $text == *"$msg"* && $rc == 1 && ! -e $absent ]]; then
    passed=$((passed+1)); echo "PASS $name"
  else
    failed=$((failed+1)); echo "FAIL $name: exit $rc, box: $text"
  fi
}

cd "$(mktemp -d)"
run_case "launch in an empty folder" "补丁文件不完整，请将整合包完整解压到游戏主程序所在目录。" locale_runtime/last-launch.txt

cd "$(mktemp -d)"
mkdir fonts locale_runtime
for f in magicaride_main.exe magicaride_main.sec5 fonts/MRFont.ttf locale_runtime/{LEProc.exe,LECommonLibrary.dll,LoaderDll.dll,LocaleEmulator.dll,LEConfig.xml}; do echo test > "$f"; done
run_case "--check with files not of the package" "程序与脚本不是本整合包的简体+免转区版本。请重新安装简体+免转区补丁，避免混用旧版本。" locale_runtime/launcher-check.txt --check

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
