/*
 * Runs the program's real entry point in-process against a fresh temporary tree of folders 1, 2, 3
 * and 外, with a 構成.txt written beside the executable that makes 1, 2 and 3 the 見積 route in that
 * order. While the program runs, a timer polling every 50 ms answers each newly visible form
 * through a per-test callback and records the form's title in 表示. The tests then check file
 * locations, the Shift_JIS move log, those titles, and UDP reports. Tests run one at a time
 * because every run shares 構成.txt, the log file and Program's static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using 電子文書toNextFolder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 実際のエントリポイントから回覧させ、出たダイアログにはタイマーで答える
public class 回覧Tests : IDisposable
{
    /// <summary>
    /// exeFolder is where 構成.txt and 文書移動ログ.txt live, so every test reads and writes the same two
    /// files there.
    /// </summary>
    static readonly Assembly exe = typeof(Folder).Assembly;
    static readonly string exeFolder = Path.GetDirectoryName(exe.Location);
    /// <summary>
    /// The GUID suffix gives each test instance its own root, and Dispose deletes that root
    /// recursively.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "回覧test" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Titles of the forms that were answered, in the order they appeared.
    /// </summary>
    readonly List<string> 表示 = new List<string>();

    public 回覧Tests() {
        // Folders 1, 2 and 3 form the route; 外 lies outside every route.
        foreach (string d in new[] { "1", "2", "3", "外" }) Directory.CreateDirectory(P(d));
        構成();
        // Deleting the log first means a test reads only the lines its own runs wrote; File.Delete
        // does nothing when the file is absent.
        File.Delete(Path.Combine(exeFolder, "文書移動ログ.txt"));
    }

    public void Dispose() {
        Directory.Delete(root, true);
    }

    string P(string name) => Path.Combine(root, name);
    /// <summary>
    /// Gives the backslash form that the program compares and logs, since names such as "1/a.txt"
    /// contain '/'.
    /// </summary>
    string W(string name) => P(name).Replace('/', '\\');

    void 構成(string serverName = "", int serverPort = 0, int 更新秒数 = 0) {
        // 確認msg is always on; an empty serverName and port 0 are the defaults. For example,
        // 構成(更新秒数: 60) writes 更新秒数=60 with the same route.
        File.WriteAllText(Path.Combine(exeFolder, "構成.txt"), $"serverName={serverName}\nserverPort={serverPort}\n確認msg=on\n更新秒数={更新秒数}\n見積={W("1")},{W("2")},{W("3")}\n", Encoding.UTF8);
    }

    void 実行(params string[] args) => 実行(f => DialogResult.OK, args);

    void 実行(Func<Form, DialogResult> 応答, params string[] args) {
        // Resets every static field of Program except keyboard to its default (0, false or null),
        // so state from an earlier run does not carry into this one.
        foreach (FieldInfo f in exe.GetType("電子文書toNextFolder.Program").GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
            if (f.Name != "keyboard") f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }
        Exception 失敗 = null;
        var 応答済 = new HashSet<Form>();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) => {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) {
                // Add returns false for a form that was already answered, so each showing gets
                // exactly one answer; the VisibleChanged handler forgets the form so that it is
                // answered again if it is shown again.
                if (!f.Visible || !応答済.Add(f)) continue;
                f.VisibleChanged += (s2, e2) => 応答済.Remove(f);
                表示.Add(f.Text);
                DialogResult r;
                // A failing callback is kept and rethrown after the entry point returns rather
                // than thrown inside Tick; meanwhile the form gets Cancel so the run can still
                // finish.
                try { r = 応答(f); } catch (Exception ex) { 失敗 = ex; r = DialogResult.Cancel; }
                // A modal dialog closes once its DialogResult is set, while a modeless form such
                // as the main window is closed directly.
                if (f.Modal) f.DialogResult = r; else f.Close();
            }
        };
        timer.Start();
        try {
            exe.EntryPoint.Invoke(null, new object[] { args });
        } finally {
            timer.Dispose();
            // Closing and clearing the listeners stops any listener a run added from carrying over
            // into the next run.
            foreach (TraceListener l in Debug.Listeners) l.Close();
            Debug.Listeners.Clear();
        }
        if (失敗 != null) throw 失敗;
    }

    DialogResult 選ぶ(Form f, string folder) {
        if (f is Folder) {
            ComboBox cmb = f.Controls.OfType<ComboBox>().Single();
            // Combo items read "kind : path", so the item is matched by its path suffix; if
            // nothing matches, FindIndex gives -1 and the combo is left with no selection.
            cmb.SelectedIndex = cmb.Items.Cast<string>().ToList().FindIndex(i => i.EndsWith(W(folder)));
        }
        return DialogResult.OK;
    }

    [Fact]
    public void 次のフォルダへ移動しログを残す() {
        File.WriteAllText(P("1/a.txt"), "a");
        File.WriteAllText(P("1/b.txt"), "b");
        // Each document in folder 1 should move to folder 2, the next folder in the route, and
        // each move should be followed by its own 回覧完了 form.
        実行(W("1/a.txt"), W("1/b.txt"));
        Assert.True(File.Exists(P("2/a.txt")) && File.Exists(P("2/b.txt")));
        Assert.False(File.Exists(P("1/a.txt")) || File.Exists(P("1/b.txt")));
        // The log has one Shift_JIS line per moved document, and each line ends with the document
        // name and its From and To folders.
        string[] log = File.ReadAllLines(Path.Combine(exeFolder, "文書移動ログ.txt"), Encoding.GetEncoding("Shift_JIS"));
        Assert.Equal(2, log.Length);
        Assert.EndsWith("文書=b.txt,From=" + W("1") + ",To=" + W("2"), log[1]);
        Assert.Equal(new[] { "回覧完了", "回覧完了" }, 表示);
    }

    [Fact]
    public void 文書フォルダの奥のパスからフォルダごと移動() {
        Directory.CreateDirectory(P("1/doc/sub"));
        File.WriteAllText(P("1/doc/sub/x.txt"), "x");
        // A path deep inside 1/doc should move the whole doc folder, the entry directly under the
        // route folder.
        実行(W("1/doc/sub/x.txt"));
        Assert.True(File.Exists(P("2/doc/sub/x.txt")));
        Assert.False(Directory.Exists(P("1/doc")));
    }

    [Fact]
    public void 回覧先に同名があれば連番を付ける() {
        // Because 2 already holds a.xlsx and doc, the first run should produce a-1.xlsx and doc-1,
        // and the second a-2.xlsx and doc-2. Each clash shows one 警告 form: 2 per run, 4 in total.
        File.WriteAllText(P("2/a.xlsx"), "");
        Directory.CreateDirectory(P("2/doc"));
        for (int n = 1; n <= 2; n++) {
            File.WriteAllText(P("1/a.xlsx"), "");
            Directory.CreateDirectory(P("1/doc"));
            File.WriteAllText(P("1/doc/x.txt"), "");
            実行(W("1/a.xlsx"), W("1/doc"));
            Assert.True(File.Exists(P("2/a-" + n + ".xlsx")));
            Assert.True(File.Exists(P("2/doc-" + n + "/x.txt")));
        }
        Assert.Equal(4, 表示.Count(t => t == "警告"));
    }

    [Fact]
    public void 回覧フォルダ外の文書は選んだフォルダへ複写() {
        File.WriteAllText(P("外/n.txt"), "n");
        Directory.CreateDirectory(P("外/nd/sub"));
        File.WriteAllText(P("外/nd/top.txt"), "t");
        File.WriteAllText(P("外/nd/sub/y.txt"), "y");
        File.WriteAllText(P("1/m.txt"), "m");
        // 開かれたままのファイルで複写が途中で止まっても、閉じた後の再試行で複写し終える
        FileStream 使用中 = File.Open(P("外/nd/sub/y.txt"), FileMode.Open, FileAccess.Read, FileShare.None);
        // y.txt is held open with FileShare.None, so copying it fails until the form titled ""
        // releases the handle; the retry prompt is answered with Cancel.
        実行(f => {
            if (f.Text == "") 使用中.Dispose();
            return f.Text == "回覧エラー発生。再試行確認" ? DialogResult.Cancel : 選ぶ(f, "2");
        }, W("外/nd"), W("外/n.txt"), W("1/m.txt"));
        // Disposing again releases the handle even if the "" form never appeared; a FileStream may
        // be disposed more than once.
        使用中.Dispose();
        // Documents outside every route should be copied into the chosen folder 2 and kept at
        // their source, while m.txt, which is inside the route, should be moved.
        Assert.True(File.Exists(P("2/n.txt")) && File.Exists(P("2/nd/sub/y.txt")));
        Assert.True(File.Exists(P("外/n.txt")) && File.Exists(P("外/nd/sub/y.txt")));
        Assert.True(File.Exists(P("2/m.txt")) && !File.Exists(P("1/m.txt")));
        Assert.Equal(1, 表示.Count(t => t == ""));
    }

    [Fact]
    public void 選択モードでは選んだフォルダへ移動() {
        File.WriteAllText(P("1/s.txt"), "s");
        // With -select, the dialog is shown even for a document already in a route, and choosing 3
        // overrides the default next folder 2.
        実行(f => 選ぶ(f, "3"), "-select", W("1/s.txt"));
        Assert.True(File.Exists(P("3/s.txt")));
        Assert.False(File.Exists(P("2/s.txt")));
    }

    [Fact]
    public void 回覧できない時は何も動かさない() {
        File.WriteAllText(P("1/r.txt"), "r");
        File.WriteAllText(P("3/z.txt"), "z");
        // None of these three runs should move anything: the route folder itself, a document in
        // the last folder 3, and a cancelled selection.
        実行(W("1"));
        実行(W("3/z.txt"));
        実行(f => DialogResult.Cancel, "-select", W("1/r.txt"));
        Assert.Equal(new[] { "移動エラー", "移動エラー", "回覧先の選択" }, 表示);
        Assert.True(File.Exists(P("1/r.txt")) && File.Exists(P("3/z.txt")));
    }

    [Fact]
    public void 古い文書は確認で止められる() {
        構成(更新秒数: 60);
        File.WriteAllText(P("1/old.txt"), "o");
        Directory.CreateDirectory(P("1/od/sub"));
        File.WriteAllText(P("1/od/sub/o.txt"), "o");
        File.SetLastWriteTime(P("1/old.txt"), DateTime.Now.AddHours(-1));
        File.SetLastWriteTime(P("1/od/sub/o.txt"), DateTime.Now.AddHours(-1));
        // 更新秒数=60 and a last write time one hour ago should bring up 確認. Answering No leaves the
        // document in place; answering Yes lets it move.
        実行(f => f.Text == "確認" ? DialogResult.No : DialogResult.OK, W("1/old.txt"));
        Assert.True(File.Exists(P("1/old.txt")));
        // 確認 is expected for od even though the folder itself was just created, because the file
        // nested inside it is old.
        実行(f => f.Text == "確認" ? DialogResult.No : DialogResult.OK, W("1/od"));
        Assert.True(File.Exists(P("1/od/sub/o.txt")));
        実行(f => f.Text == "確認" ? DialogResult.Yes : DialogResult.OK, W("1/old.txt"));
        Assert.True(File.Exists(P("2/old.txt")));
        Assert.Equal(new[] { "確認", "確認", "確認", "回覧完了" }, 表示);
    }

    [Fact]
    public void 引数なしでは回覧ルートを表示() {
        var 木 = new List<string>();
        string 題 = null;
        実行(f => {
            題 = f.Text;
            foreach (TreeNode n in f.Controls.OfType<TreeView>().Single().Nodes) {
                木.Add(n.Text);
                foreach (TreeNode c in n.Nodes) 木.Add(c.Text);
            }
            // With no arguments the main form shows the route tree; being modeless, it is closed
            // whatever the callback returns.
            return DialogResult.None;
        });
        Assert.Equal(new[] { "見積", W("1"), W("2"), W("3") }, 木);
        Assert.Contains(exe.GetName().Version.ToString(), 題);
    }

    [Fact]
    public void 利用者の表示名をディレクトリから得る() {
        MethodInfo getUserInfo = exe.GetType("ADuser").GetMethod("getUserInfo");
        // The third argument is read back from args after Invoke. The known user should give 0 and
        // a display name, while an unknown name, "h*" and "hanako)" should each give -1 and "".
        foreach (var (user, 結果, 名前) in new[] { ("hanako", 0, "Hanako Yamada"), ("nobody", -1, ""), ("h*", -1, ""), ("hanako)", -1, "") }) {
            object[] args = { user, "name", "" };
            Assert.Equal(結果, getUserInfo.Invoke(null, args));
            Assert.Equal(名前, args[2]);
        }
    }

    [Fact]
    public void 回覧をログサーバーへ報告() {
        // Binding to loopback port 0 gets a free port. The run with an empty serverName should
        // send nothing, and the run with localhost should send exactly one '|'-separated datagram.
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) {
            int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
            File.WriteAllText(P("1/q1.txt"), "");
            File.WriteAllText(P("1/q2.txt"), "");
            構成("", port);
            実行(W("1/q1.txt"));
            構成("localhost", port);
            実行(W("1/q2.txt"));
            // With a 10-second timeout, a report that never arrives makes Receive throw instead of
            // hanging the test.
            server.Client.ReceiveTimeout = 10000;
            IPEndPoint from = null;
            string[] 報告 = Encoding.UTF8.GetString(server.Receive(ref from)).Split('|');
            Assert.Equal(new[] { "TaroKairan", "TRANS", exe.GetName().Version.ToString(), "putLog", "q2.txt", W("2") }, 報告.Skip(1));
            // Zero bytes left after one Receive proves that only one report was sent.
            Assert.Equal(0, server.Available);
        }
    }
}
