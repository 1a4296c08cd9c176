/*
 * Entry point of a tool that circulates a document file or folder from the storage folder it sits
 * in to the next destination folder, which the Folder object chooses. With no arguments it only
 * runs Form1. Otherwise each argument goes through a fixed sequence: find the source, check how
 * recently the item was modified, pick the destination, and make a name that doesn't collide
 * there. It then renames the item in place, asks for confirmation and moves or copies it with
 * retries. Last, it shows a completion form, appends a Shift_JIS log line and sends a UDP notice.
 * All of this shares the static fields, and Folder.構成入手 must run first because it fills the server
 * settings that udpsend reads.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Reflection;
using Microsoft.VisualBasic.Devices;

namespace 電子文書toNextFolder
{
    static class Program
    {
        /// <summary>
        /// Read once at start-up, only to see whether Ctrl is held.
        /// </summary>
        static Keyboard keyboard = new Keyboard();
        /// <summary>
        /// Created before the argument loop and used for every argument; it supplies folder
        /// lookups, dialogs and the checkbox and numeric settings read here.
        /// </summary>
        static Folder folder1;
        public static bool selectMode;
        public static string version;

        /// <summary>
        /// Reset for each argument; true when the item comes from outside the storage folders,
        /// which makes it a copy instead of a move.
        /// </summary>
        static bool newMode;
        /// <summary>
        /// Reset for each argument; true when the item being circulated is a folder rather than a
        /// file.
        /// </summary>
        static bool 対象はフォルダ;
        /// <summary>
        /// Log stream, opened anew for every entry in the append loop and closed through sw.
        /// </summary>
        static FileStream fs;
        static StreamWriter sw;
        static string serverName;
        static int serverPort;


        [STAThread]
        static void Main(string[] args)
        {
            // Holding Ctrl at launch has the same effect as a leading "-select" argument.
            if (keyboard.CtrlKeyDown) {
                selectMode = true;
            }

            Folder.構成入手(out serverName, out serverPort);

            //Listenerの登録
            TextWriterTraceListener myListener = new TextWriterTraceListener(Path.Combine(Folder.parameterFolder, "TransToolTraceFile.txt"));
            // Debug messages, including Debug.Fail and Debug.Assert text, are written to a trace
            // file in the parameter folder; Debug calls take effect only in builds with DEBUG
            // defined.
            Debug.Listeners.Add(myListener);
            //AutoFlushをtrueにセットすることで、フラッシュ忘れ防止
            Debug.AutoFlush = true;

            // The version string is sent in every UDP datagram.
            version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // With no arguments only the interactive form runs, and the program ends when it
            // closes.
            if (args.Length == 0) {
                Application.Run(new Form1());
                return;
            }


            //      →→→→→ ここから引数があった時の処理
            folder1 = new Folder();
            // Created only for arguments that lie below a top-level item, and released only under
            // the same condition.
            Mutex mtx = null;

            int i = 0;
            // "-select" is treated as a flag only when a path follows it; given alone, it is
            // processed as a path.
            if (args.Length > 1 && args[0] == "-select") {
                i = 1;
                selectMode = true;
            }
            // Each argument is one path. Any return inside the loop also drops the remaining
            // arguments.
            for (; i < args.Length; i++) {//引数に対しループ
                int from1Length= 0;
                string from1Whole = "";
                string from1 = "";
                string fromPath = "";
                string to1 = "";
                string toPath = "";
                string dandori = "";
                string dandoriBefore = "";
                string dandoriRename = "";
                string hensyu = "";
                string arugimama = args[i];
                // A "~" is taken as a sign of an 8.3 short name and expanded, so the path can be
                // compared with the long-form source folder.
                if(arugimama.Contains("~")) {
                    arugimama = getLongPath(arugimama);  //      ショートパスの解決（~の展開）
                }

                bool fileMode = false;  //起動パラメータにファイルが指定されている時にtrueにする
                newMode = false;        //新規文書かどうかと対象の種類は引数ごとに判断し直す
                対象はフォルダ = false;
                if (File.Exists(arugimama)) {
                    fileMode = true;
                }

                // Three outcomes follow: the argument itself (refused as a folder that can't be
                // circulated), an empty string (the item is outside the storage folders), or the
                // storage folder that contains it.
                fromPath = folder1.getFromfolder(arugimama);
                if (fromPath.Equals(arugimama, StringComparison.OrdinalIgnoreCase)) {
                    System.Windows.Forms.MessageBox.Show("これは回覧出来ないフォルダーです。", "移動エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }

                if (fromPath == "") {    // ナイ時はとりあえず左下に表示するTreeviewのルートにする
                    DialogResult result = System.Windows.Forms.MessageBox.Show("この文書は、文書回覧用の格納フォルダの外にあるので、新規回覧文書と見なし、格納先の選択メニューを表示します。\r"
                        + "また、移動ではなく複写します。\r" + Environment.NewLine
                        + arugimama, "新規文書",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    if (result == DialogResult.OK) {
                        // An empty string or "/CANCEL" from the chooser aborts the run.
                        toPath = folder1.getStartFolder(arugimama);
                        if (toPath == "" || toPath == "/CANCEL") {
                            return;
                        }
                        // Destination is the chosen folder plus the last path segment, e.g.
                        // "C:\work\見積.xlsx" with toPath "D:\A" gives "D:\A\見積.xlsx".
                        dandoriRename = toPath + @"\" + arugimama.Split('\\')[arugimama.Split('\\').Length - 1];
                        dandoriBefore = arugimama;
                        if (!File.Exists(dandoriBefore)) {        //新規回覧メニュー選択時でまだフォルダが選ばれていない場合はここに来ない
                            対象はフォルダ = true;
                        }
                        // For new items, fromPath and from1 come from splitting the argument at
                        // its last backslash.
                        fromPath = arugimama.Substring(0, arugimama.LastIndexOf('\\'));
                        from1 = arugimama.Substring(arugimama.LastIndexOf('\\') + 1);

                        newMode = true;

                    } else {
                        return;
                    }
                } else {
                    if (arugimama.StartsWith(fromPath, StringComparison.OrdinalIgnoreCase)) {
                        // Example: fromPath "X:\in" and argument "X:\in\Doc\sub\a.txt" give
                        // from1Whole "Doc\sub\a.txt", from1 "Doc" and from1Length 2, so the whole
                        // top-level item "Doc" is circulated.
                        from1Whole = arugimama.Substring(fromPath.Length + 1);    //引数に渡されたものから回覧元パスを引いて１つ目のファイルもしくはフォルダ名を取り出す
                    } else {
                        Debug.Fail("フォルダ名処理で内部矛盾を発見", arugimama + " " + fromPath);
                    }
                    
                    if (from1Whole.Contains(@"\")) {
                        from1 = from1Whole.Remove(from1Whole.IndexOf(@"\"));      //引数から取得したfrom1が２階層以下のパスだった場合、リネーム用に１階層のパスにしておく
                    } else {
                        from1 = from1Whole;
                    }
                    dandoriBefore = fromPath + @"\" + from1;                                  //これから回覧文書として生成する"もと"となるファイル/フォルダのパスを生成

                    // An existing file is checked by its own write time, and anything else as a
                    // folder; a true result ends the run.
                    if (File.Exists(dandoriBefore)) {
                        対象はフォルダ = false;
                        if (ファイルの更新時刻遅すぎ(dandoriBefore)) {
                            return;
                        }
                    } else {
                        対象はフォルダ = true;
                        if (フォルダ下のファイルの更新時刻遅すぎ(dandoriBefore)) {
                            return;
                        }
                    }

                    // "", "/END" and "/CANCEL" all stop the run, but only "" shows an error.
                    toPath = folder1.getTofolder(arugimama);
                    if (toPath == "") {    // ナイ時か、コンボボックスを触らずスタート
                        System.Windows.Forms.MessageBox.Show("回覧先の判断がつきません(フォルダ移動先パラメータは該当先フォルダが見当たりません)。"
                            + Environment.NewLine + arugimama, "移動エラー",
                            MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        return;
                    }
                    if (toPath == "/END") {
                        return;
                    }
                    if (toPath == "/CANCEL") {
                        return;
                    }

                    dandori = folder1.getDocumentKind();

                    //①ここで文書入れ替え時'e'に文書階層数の差分を取っておく。
                    //②文書が回覧先に既存でダブったとき、文書末尾に付ける"Serial番号"を付ける
                    //③確認ダイアログの生成
                    from1Length = from1Whole.Split('\\').Length - 1;
                    if (from1Length != 0) {
                        // A named, system-wide mutex is tried without waiting; if another process
                        // holds "TRANS", this one quits quietly.
                        mtx = new Mutex(false, "TRANS");
                        if (mtx.WaitOne(0, false) == false) {
                            return;
                        }
                    }
                    dandoriRename = toPath + @"\" + from1;
                }

                //はじめに文書判別の名前を変える(""の時は変えない)  "現場-工事番号"部分を付け替える
                int serial = 1;
                if (対象はフォルダ) {       // 回覧先におフォルダがあった場合の巡回処理  -1がSerial番号
                    // While the destination folder exists, a trailing "-N" of 1 to 3 digits is
                    // incremented, or else "-1" is appended: "Doc" becomes "Doc-1", then "Doc-2".
                    // An existing "-12" becomes "-13".
                    while (Directory.Exists(dandoriRename + @"\")) {
                        serial++;
                        if (System.Text.RegularExpressions.Regex.IsMatch(dandoriRename, @".*(-[0-9]{1,3})$")) {
                            string s = dandoriRename.Substring(dandoriRename.LastIndexOf('-') + 1);
                            int n = int.Parse(s) + 1;                                       //※-9 の次は -10 　ここで  -x を -x+1 に変更するからセレクトが必要
                            dandoriRename = dandoriRename.Remove(dandoriRename.LastIndexOf('-') + 1) + n.ToString();
                        } else {
                            dandoriRename += "-1";
                        }
                    }

                } else {                    //回覧先にファイルがあった場合。
                    // Same scheme for files, with the suffix placed before the extension:
                    // "見積.xlsx" becomes "見積-1.xlsx", then "見積-2.xlsx".
                    while (File.Exists(dandoriRename)) {
                        serial++;
                        if (System.Text.RegularExpressions.Regex.IsMatch(dandoriRename, @".*(-[0-9]{1,3})" + Path.GetExtension(dandoriRename) + @"$")) {
                            string s = Path.GetFileNameWithoutExtension(dandoriRename).Substring(Path.GetFileNameWithoutExtension(dandoriRename).LastIndexOf('-') + 1);
                            int n = int.Parse(s) + 1;                                       //※-9 の次は -10 　ここで  -x を -x+1 に変更するからセレクトが必要
                            dandoriRename = dandoriRename.Remove(dandoriRename.LastIndexOf('-') + 1) + n.ToString() + Path.GetExtension(dandoriRename);
                        } else {
                            dandoriRename = dandoriRename.Remove(dandoriRename.Length - Path.GetExtension(dandoriRename).Length) + "-1" + Path.GetExtension(dandoriRename);
                        }
                    }
                }


                // hensyu is the final full destination path, and to1 below is just its last
                // segment.
                hensyu = dandoriRename;
                
                if (serial > 1) {
                    MessageBox.Show(from1 + "は、回覧先に名前の同じものがあるので、末尾を" + hensyu + "に変えた後格納します。", "警告",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                to1 = hensyu.Substring(dandoriRename.LastIndexOf('\\') + 1);            //ファイル階層の深さに対処

                if (fileMode) {
                    // Sends one Backspace keystroke per extra level to whichever window has focus.
                    for (int renmeCount = 0; renmeCount < from1Length; renmeCount++) {     //逆に避難先に移動しているファイルは戻さずダンドリフォルダの名称だけ変えるためそれを打ち消す
                        SendKeys.SendWait("{BACKSPACE}");
                    }
                } else {
                    for (int renmeCount = 0; renmeCount < from1Length; renmeCount++) {     //逆に避難先に移動しているフォルダはダンドリフォルダの名称を戻して下準備
                        SendKeys.SendWait("{BACKSPACE}");
                    }
                }

                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                // When a serial was added, the item is first renamed inside its source folder,
                // then moved under the new name. A new document keeps its name outside and is
                // copied under the new name.
                if (from1 != to1 && !newMode) {
                    // The renamed item stays in the source folder. If the rename fails, the run
                    // stops before anything has been moved, and dandori then points to the renamed
                    // item.
                    string to1_whole = fromPath + @"\" + to1;
                    try {
                        if (対象はフォルダ) {
                            Directory.Move(dandoriBefore + @"\", to1_whole + @"\");
                        } else {
                            File.Move(dandoriBefore, to1_whole);
                        }
                    } catch (Exception e) {
                        MessageBox.Show("エラー発生（" + e.Message + "）。" + Environment.NewLine
                            + "from:" + dandoriBefore + Environment.NewLine
                            + "  to:" + to1_whole + Environment.NewLine
                            + "閉じられていないものが含まれている可能性があります。Excelやフォルダ等を閉じて再度回覧して下さい。", "名前変更エラー",
                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        return;
                    }
                    dandori = to1_whole;
                } else {
                    dandori = dandoriBefore;
                }

                // The confirmation dialog is skipped when chk確認msg is checked.
                if (!folder1.chk確認msg.Checked) {
                    DialogResult result = System.Windows.Forms.MessageBox.Show(String.Format("文書種類 = {1}{0}{0}回覧文書 = {2}{0}{0}FROM = {3}{0}{0}TO = {4}{0}",
                        Environment.NewLine, folder1.getDocumentKind(), to1, fromPath, toPath),
                        "確認", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly | MessageBoxOptions.RightAlign);
                    if (result == DialogResult.Cancel) return;
                }

                // Each failure shows its message. The first ten consecutive failures wait 500 ms
                // and try again; the eleventh asks the user, and OK starts another round of ten.
                int retry = 0;
                while (true) {

                    try {
                        if (対象はフォルダ) {
                            Debug.Assert(System.IO.Directory.Exists(dandori), dandori + " が見つからない");
                            Debug.Assert(System.IO.Directory.Exists(toPath), toPath + " が見つからない");
                            if (newMode) {
                                // New items are copied, leaving the original outside the storage
                                // folders; existing ones are moved.
                                directoryCopy(dandori, hensyu);
                            } else {
                                Directory.Move(dandori + @"\", hensyu + @"\");
                            }
                        } else {
                            if (newMode) {
                                File.Copy(dandori, hensyu);
                            } else {
                                File.Move(dandori, hensyu);
                            }
                        }
                    } catch (Exception e) {
                        System.Windows.Forms.MessageBox.Show(e.Message);
                        if (retry >= 10) {
                            DialogResult result = System.Windows.Forms.MessageBox.Show(e.Message + Environment.NewLine
                                + Environment.NewLine + "FROM : " + dandori + Environment.NewLine
                                + "  TO : " + hensyu + Environment.NewLine
                                + Environment.NewLine + "♪回覧元に閉じられていないものが含まれている可能性があります。"
                                + Environment.NewLine + "再試行しますのでExcel等を閉じて、又は暫く待った後ＯＫを押して下さい。", "回覧エラー発生。再試行確認", MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            if (result == DialogResult.Cancel) {
                                return;
                            }
                            retry = 0;

                        } else {
                            retry++;
                            System.Threading.Thread.Sleep(500);
                        }

                        continue;
                    }
                    break;
                }
                // Shown modally, so logging and the mutex release wait until it is closed.
                complete myForm = new complete(to1);
                myForm.ShowDialog();

                if (from1Length != 0) {
                    mtx.ReleaseMutex();
                    mtx.Close();
                }

                // FileShare.None keeps writers exclusive. Opening is tried up to 100 times with a
                // 100 ms pause, and if every try fails no log line is written.
                for (int retryCount = 0; retryCount < 100; retryCount++) {
                    try {
                        fs = new FileStream(Path.Combine(Folder.parameterFolder, "文書移動ログ.txt"), FileMode.Append, FileAccess.Write, FileShare.None);//指定パスのファイルを追加書込モードで開く
                        sw = new StreamWriter(fs, System.Text.Encoding.GetEncoding("Shift_JIS"));  //↑のファイルストリームでストリームライターを生成。                 
                        sw.WriteLine("DateTime={0:yyMMdd HH:mm:ss},文書={3},From={1},To={2}", DateTime.Now, fromPath, toPath, to1);
                        sw.Close();
                        break;
                    } catch {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                try {
                    // A send failure only reaches the Debug output and does not stop the loop.
                    udpsend("putLog", to1, toPath);
                } catch(Exception e) {   // ログだけのために用意
                    Debug.Print("udpsend error : {0}", e.Message);
                }


                // Moving the top-level item already took the other selected paths inside it, so
                // the remaining arguments are skipped.
                if (from1Length != 0 && args.Length > 1) {  //処理した対象が２階層以上の時は上位の文書ごと回覧済みなので、残りの引数は処理しない
                    break;
                } //この文はfor文に対するbreak
            } // for文終了
        }

        // 更新秒数からはみ出していたらtrueで返す
        // return == trueで回覧を中止
        static bool ファイルの更新時刻遅すぎ(string filePath) {
            // A setting of 0 turns the check off. Otherwise, with 60 seconds and a file written 90
            // seconds ago, the user is asked and shown 90; "No" returns true.
            if (folder1.更新秒数updown.Value != 0) {
                if (File.GetLastWriteTime(filePath).AddSeconds((double)folder1.更新秒数updown.Value) < DateTime.Now) {
                    int 経過秒数 = (int)(DateTime.Now - File.GetLastWriteTime(filePath)).TotalSeconds;
                    DialogResult result = System.Windows.Forms.MessageBox.Show(
                        String.Format("{1}の更新時刻は{0}{2} ( {4} 秒前 )です。ファイルを回覧して良いですか？",
                        Environment.NewLine, filePath, File.GetLastWriteTime(filePath), folder1.更新秒数updown.Value, 経過秒数), "確認",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                    if (result == DialogResult.No) {
                        return true;
                    }
                }
            }
            return false;
        }

        //更新秒数から外れていたりファイルが無かったらtrueで返す回覧させない
        //return == trueで回覧を中止  フォルダとその１段下のフォルダ内のファイルで判定する。
        static bool フォルダ下のファイルの更新時刻遅すぎ(string folderPath) {
            // Looks at files in the folder and one level below, with anything deeper ignored. Any
            // file written within the set seconds returns false at once; otherwise the newest time
            // is shown, and "No" returns true.
            if (folder1.更新秒数updown.Value != 0) {
                DateTime latestTime = DateTime.MinValue;
                DateTime trgTime = DateTime.MinValue;
                foreach (string path in Directory.GetFiles(folderPath)) {
                    trgTime = File.GetLastWriteTime(path);
                    if (trgTime.AddSeconds((double)folder1.更新秒数updown.Value) > DateTime.Now) {
                        return false;
                    }
                    if (latestTime < trgTime) {
                        latestTime = trgTime;
                    }
                }
                foreach (string folder in Directory.GetDirectories(folderPath)) {
                    foreach (string path in Directory.GetFiles(folder)) {  //フォルダ下のフォルダ下を一段まで見に行く
                        trgTime = File.GetLastWriteTime(path);
                        if (trgTime.AddSeconds((double)folder1.更新秒数updown.Value) > DateTime.Now) {
                            return false;
                        }
                        if (latestTime < trgTime) {
                            latestTime = trgTime;
                        }
                    }
                }
                // trgTime is still MinValue only when no file was found at either level.
                if (trgTime == DateTime.MinValue) {
                    DialogResult result = System.Windows.Forms.MessageBox.Show(
                        "このフォルダも１段下のフォルダもファイルが入っていませんが、回覧して良いですか？", "確認",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);
                    if (result == DialogResult.No) {
                        return true;
                    }
                } else {
                    int 経過秒数 = (int)(DateTime.Now - latestTime).TotalSeconds;
                    DialogResult result = System.Windows.Forms.MessageBox.Show(
                        String.Format("{1}の更新時間は{0} {2} ( {4}秒前 ) です。回覧しても良いですか？",
                        Environment.NewLine, folderPath, latestTime.ToString("MM/dd HH:mm:ss"), folder1.更新秒数updown.Value, 経過秒数), "確認",
                       MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);

                    if (result == DialogResult.No) {
                        return true;
                    }
                }
            }
            return false;
        }

        //ToolTraceへの送信(textの[0]は送信の種類)
        private static void udpsend(params string[] text) {
            // Nothing is sent when no server name is configured.
            if (serverName.Trim() != "") {
                var user = System.Environment.UserName;
                // Replaces the login name with the directory "name" attribute when the lookup
                // succeeds; on failure the login name stays, and spaces are removed either way.
                ADuser.getUserInfo(user, "name", ref user);
                user = user.Replace(" ", "");
                System.Net.Sockets.UdpClient client = new System.Net.Sockets.UdpClient();
                // A pipe-separated UTF-8 datagram: time|user|TRANS|version|kind|fields... The UDP
                // client is closed once it is sent.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString("MM/dd HH:mm:ss") + "|" + user + "|" + "TRANS" + "|" + version + "|" + string.Join("|", text));
                client.Connect(serverName, serverPort);
                client.Send(bytes, bytes.Length);
                client.Close();
            }
        }

        /// <summary>
        /// Rebuilds the path one segment at a time, asking each parent directory for the entry that
        /// matches the segment and keeping its FullName. "C:\PROGRA~1\x" splits into root "C:\" and
        /// parts "PROGRA~1" and "x". When a segment doesn't match exactly one entry, Debug.Fail
        /// only reports it and the segment is not appended.
        /// </summary>
        public static string getLongPath(string path) {
            string root = Path.GetPathRoot(path);
            string[] parts;
            if ((path.Length > root.Length) && (path[root.Length] == '\\')) {
                parts = path.Substring(root.Length + 1).Split(Path.DirectorySeparatorChar);
            } else {
                parts = path.Substring(root.Length).Split(Path.DirectorySeparatorChar);
            }

            string longPath = root;
            foreach (string part in parts) {
                var dir = new DirectoryInfo(longPath);
                var fileSystemInfos = dir.GetFileSystemInfos(part);
                if (fileSystemInfos.Length == 1) {
                    longPath = fileSystemInfos[0].FullName;
                } else {
                    Debug.Fail("error happen at getLongPath()", "short path = " + path);
                }
            }

            return longPath;
        }

        /// <summary>
        /// Recursively copies the files of a folder and then each subfolder, creating destination
        /// folders as needed.
        /// </summary>
        private static void directoryCopy(string sourceDirName, string destDirName) {

            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the source directory does not exist, throw an exception.
            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory does not exist, create it.
            DirectoryInfo newDir = new DirectoryInfo(destDirName);
            if (!newDir.Exists) {
                newDir.Create();
            }
            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files) {
                // Overwrite is true, so a retry after a copy that stopped partway copies again over
                // the files that the failed try already wrote.
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            }


            // Copy the subdirectories and their contents to the new location.
            foreach (DirectoryInfo subdir in dirs) {
                string newDestinationDir = Path.Combine(destDirName, subdir.Name);
                directoryCopy(subdir.FullName, newDestinationDir);
            }
            // Timestamps are set after the contents are copied, since adding files changes a
            // folder's write time.
            newDir.LastWriteTime = dir.LastWriteTime;
            newDir.CreationTime = dir.CreationTime;
        }

    }

}
