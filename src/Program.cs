/*
 * Starts a Python GUI script from the first candidate directory that holds both a windowless
 * Python interpreter and gui_launcher.py. Main takes an ordered, de-duplicated directory list from
 * Candidates, which routes every path through AddCandidate, and asks FindPython for an interpreter
 * in each one. The first directory with both files wins, and later ones are never checked; if none
 * qualifies, an error box is shown instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

// 极简启动器：
//   1) 用 AppDomain.BaseDirectory（== 这个 exe 所在目录）定位包，
//      不依赖 CWD、不查 PATH —— 这样 shortcut 的 WorkingDirectory
//      写成什么都没关系，绝不会误选 PATH 里的旧 python 包。
//   2) 用 pythonw.exe（GUI 子系统）启动，启动器自己立刻退出。
//   3) 找不到就弹窗提示，保证再也不可能「点了没反应」。
static class Program
{
    // 按优先级列出要找包的目录：AppDomain.BaseDirectory (更稳健) -> 当前可执行
    // 所在目录 -> 用户的本地安装目录。
    static List<string> Candidates()
    {
        List<string> list = new List<string>();
        // Case-insensitive matching, so paths that differ only in letter case count once.
        HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        AddCandidate(list, seen, AppDomain.CurrentDomain.BaseDirectory);
        // A failure to resolve the executable path only drops this candidate.
        try { AddCandidate(list, seen, Path.GetDirectoryName(Application.ExecutablePath)); }
        catch (Exception) { }
        AddCandidate(list, seen, Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "And"));
        return list;
    }

    static void AddCandidate(List<string> list, HashSet<string> seen, string dir)
    {
        // Null or empty input adds nothing.
        if (dir == null || dir.Length == 0) return;
        string full;
        // Relative paths are made absolute, and a malformed path that throws is skipped.
        try { full = Path.GetFullPath(dir); }
        catch (Exception) { return; }
        // Keeps the first occurrence, so the priority order from Candidates is preserved.
        if (seen.Contains(full)) return;
        seen.Add(full);
        list.Add(full);
    }

    // 优先用包内自带的 python，其次用本地构建的 .venv。
    static string FindPython(string dir)
    {
        string bundled = Path.Combine(dir, "python", "pythonw.exe");
        if (File.Exists(bundled)) return bundled;
        // 本地直接构建的 .venv
        string venv = Path.Combine(dir, ".venv", "Scripts", "pythonw.exe");
        if (File.Exists(venv)) return venv;
        // Null tells Main to move on to the next directory.
        return null;
    }

    [STAThread]
    static void Main()
    {
        List<string> candidates = Candidates();
        for (int c = 0; c < candidates.Count; c++)
        {
            string dir = candidates[c];
            string python = FindPython(dir);
            string script = Path.Combine(dir, "gui_launcher.py");
            if (python != null && File.Exists(script))
            {
                try
                {
                    // The script path is quoted so spaces in the directory survive, and wxweb.py
                    // is passed to the script as its argument.
                    ProcessStartInfo psi = new ProcessStartInfo(python,
                        "\"" + script + "\" wxweb.py");
                    // Sets the working directory to the package so relative paths in the script
                    // resolve there, whatever the shortcut says.
                    psi.WorkingDirectory = dir;
                    // CreateNoWindow only takes effect when UseShellExecute is false.
                    psi.UseShellExecute = false;
                    psi.CreateNoWindow = true;
                    Process.Start(psi);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("启动失败：\n" + ex.Message,
                        "And", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Returns even when Start threw, so a failed launch does not fall through to later
                // candidates.
                return;
            }
        }

        // 所有候选目录都不成：要么没装，要么包不完整。这里只说明情况。
        MessageBox.Show(
            "找不到程序本体（缺少 python 运行时或 gui_launcher.py）。\n\n" +
            "请通过安装包重新安装 And，不要单独把 And.exe 拷到别处。",
            "And", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
