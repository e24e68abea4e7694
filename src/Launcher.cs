/*
 * Checks that the game package is complete and that two of its files match fixed SHA-256 digests,
 * registers the bundled font, and starts the game through LEProc.exe in the locale_runtime folder.
 * Main runs the whole path, and Hash turns a file into a lowercase hex digest for comparison. The
 * font is added only after every check passes, and the finally block removes it only if it was
 * added. Any exception ends in an error box and exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

internal static class Launcher {
  [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] private static extern int AddFontResourceEx(string file, uint flags, IntPtr reserved);
  [DllImport("gdi32.dll", CharSet=CharSet.Unicode)] private static extern bool RemoveFontResourceEx(string file, uint flags, IntPtr reserved);
  /// <summary>
  /// BitConverter gives dashed uppercase pairs such as "0A-BA", which become "0aba" so they match
  /// the lowercase constants.
  /// </summary>
  private static string Hash(string file) { using (SHA256 sha=SHA256.Create()) { using (FileStream f=File.OpenRead(file)) { return BitConverter.ToString(sha.ComputeHash(f)).Replace("-", string.Empty).ToLowerInvariant(); } } }
  [STAThread] private static int Main(string[] args) {
    string baseDir=AppDomain.CurrentDomain.BaseDirectory;
    string fontPath=Path.Combine(baseDir, "fonts\\MRFont.ttf");
    bool addedFonts=false;
    try {
      string exe=Path.Combine(baseDir, "magicaride_main.exe");
      string runtime=Path.Combine(baseDir, "locale_runtime");
      string[] required={exe, Path.Combine(baseDir, "magicaride_main.sec5"), fontPath, Path.Combine(runtime, "LEProc.exe"), Path.Combine(runtime, "LECommonLibrary.dll"), Path.Combine(runtime, "LoaderDll.dll"), Path.Combine(runtime, "LocaleEmulator.dll"), Path.Combine(runtime, "LEConfig.xml")};
      // The first missing file stops the check; its path goes into the exception, but the error
      // box shows only the message.
      foreach (string f in required) { if (!File.Exists(f)) throw new FileNotFoundException("补丁文件不完整，请将整合包完整解压到游戏主程序所在目录。", f); }
      if (Hash(Path.Combine(baseDir, "magicaride_main.sec5")) != "0aba948ee494f8526b2a57b78640237989dd85c1e20568dfed96bddc49b1957d" || Hash(exe) != "4db2e989f76a7d36f1918b686c010ba0be580c200e0bb650b7ad0d5d2487537f") throw new InvalidOperationException("程序与脚本不是本整合包的简体+免转区版本。请重新安装简体+免转区补丁，避免混用旧版本。");
      int faces=AddFontResourceEx(fontPath, 0, IntPtr.Zero);
      // A return of zero means no font face was added, and addedFonts is set only after this
      // check, so finally never removes a font that was not added.
      if (faces==0) throw new InvalidOperationException("无法加载随包字体 MRFont.ttf。"); addedFonts=true;
      // With exactly one argument, --check, a report is written and the launcher returns 0 without
      // starting the game; finally still removes the font.
      if (args.Length==1 && args[0] == "--check") { File.WriteAllText(Path.Combine(runtime, "launcher-check.txt"), "OK: package EXE and script hashes verified; fontFaces, faces=" + faces + "; zh-CN runtime present.\r\n"); return 0; }
      ProcessStartInfo info=new ProcessStartInfo(Path.Combine(runtime, "LEProc.exe"), "-runas e664eecf-14a9-49c0-b9f5-15b90925aed4 \"" + exe + "\"");
      info.WorkingDirectory=baseDir; info.UseShellExecute=false;
      using (Process p=Process.Start(info)) { if(p==null) throw new InvalidOperationException("无法启动游戏兼容组件。"); File.WriteAllText(Path.Combine(runtime, "last-launch.txt"), DateTime.Now.ToString("s")+"\r\nProfile=zh-CN; ANSI=936; Font=DFHei-GB5/MRFont; loadedFaces="+faces+"\r\nLEProcPID="+p.Id+"\r\n"); p.WaitForExit(); }
      // LEProc starts the game as its own process and exits at once; wait for the game as well, so the
      // finally block removes the font only after the game has closed.
      foreach (Process game in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe))) { using (game) game.WaitForExit(); }
      return 0;
    } catch (Exception ex) { MessageBox.Show(ex.Message, "Magica Ride 简体+免转区补丁", MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
    finally { if (addedFonts) RemoveFontResourceEx(fontPath, 0, IntPtr.Zero); }
  }
}
