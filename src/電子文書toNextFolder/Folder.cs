/*
 * Reads 構成.txt into static settings and a table of routes, each route being a document kind with
 * its folders in order, and the form doubles as the dialog for choosing a folder. getFromfolder
 * finds the route folder that contains a path and records that folder's kind on the instance.
 * getTofolder uses that kind to step to the next folder in the route, or in select mode offers the
 * route's other folders. getStartFolder offers every route folder for documents outside all
 * routes. 構成入手 must run before a Folder is built or queried, because the constructor and the
 * lookups read the static fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace 電子文書toNextFolder
{
    // 構成.txt の回覧ルートから回覧元・回覧先のフォルダを決め、選択が要る時はダイアログを出す
    public class Folder : Form
    {
        public static string parameterFolder;
        public static Dictionary<string, string[]> 回覧ルート;
        static bool 確認msg;
        static decimal 更新秒数;

        public CheckBox chk確認msg = new CheckBox { Text = "確認メッセージを出さない" };
        /// <summary>
        /// 604800 seconds, which is one week.
        /// </summary>
        public NumericUpDown 更新秒数updown = new NumericUpDown { Maximum = 86400 * 7 };
        Label lbl文書 = new Label();
        ComboBox cmb回覧先 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        string 文書種類 = "";

        // 構成.txt は UTF-8 の「名前=値」行。既知の名前以外は「文書種類=フォルダ,フォルダ,…」
        public static void 構成入手(out string serverName, out int serverPort) {
            parameterFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            serverName = "";
            serverPort = 0;
            // The table is rebuilt on each call; if a name appears on more than one line, the last
            // line's list wins.
            回覧ルート = new Dictionary<string, string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(parameterFolder, "構成.txt"), Encoding.UTF8)) {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string name = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                switch (name) {
                    case "serverName": serverName = value; break;
                    // int.Parse throws on a value that is not a number, including an empty one.
                    case "serverPort": serverPort = int.Parse(value); break;
                    case "確認msg": 確認msg = value == "on"; break;
                    case "更新秒数": 更新秒数 = decimal.Parse(value); break;
                    // Trimming trailing backslashes lets the comparisons in getFromfolder match:
                    // "見積=C:\1\, C:\2" gives ["C:\1", "C:\2"].
                    default: 回覧ルート[name] = Array.ConvertAll(value.Split(','), f => f.Trim().TrimEnd('\\')); break;
                }
            }
        }

        public Folder() {
            Text = "回覧先の選択";
            ClientSize = new Size(520, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            lbl文書.SetBounds(10, 10, 500, 20);
            cmb回覧先.SetBounds(10, 35, 500, 20);
            chk確認msg.SetBounds(10, 70, 220, 20);
            chk確認msg.Checked = 確認msg;
            Label lbl秒数 = new Label { Text = "更新秒数" };
            lbl秒数.SetBounds(250, 72, 70, 20);
            更新秒数updown.SetBounds(320, 70, 100, 20);
            // NumericUpDown throws if 更新秒数 is above its maximum of 604800.
            更新秒数updown.Value = 更新秒数;
            Button btn開始 = new Button { Text = "開始", DialogResult = DialogResult.OK };
            btn開始.SetBounds(330, 105, 80, 25);
            Button btnキャンセル = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel };
            btnキャンセル.SetBounds(420, 105, 90, 25);
            AcceptButton = btn開始;
            CancelButton = btnキャンセル;
            Controls.AddRange(new Control[] { lbl文書, cmb回覧先, chk確認msg, lbl秒数, 更新秒数updown, btn開始, btnキャンセル });
        }

        // path 自身か path を含む回覧フォルダ。どのフォルダの外なら ""
        public string getFromfolder(string path) {
            foreach (var route in 回覧ルート) {
                foreach (string f in route.Value) {
                    // Appending "\" makes C:\1 match C:\1\x but not C:\10\x; the comparison
                    // ignores case, and the first match in table order wins.
                    if (path.Equals(f, StringComparison.OrdinalIgnoreCase) || path.StartsWith(f + @"\", StringComparison.OrdinalIgnoreCase)) {
                        // getTofolder and getDocumentKind read the kind recorded here.
                        文書種類 = route.Key;
                        return f;
                    }
                }
            }
            return "";
        }

        // ルートの次のフォルダ。最後のフォルダか次が無い時は ""。選択モードではダイアログで選ぶ
        public string getTofolder(string path) {
            string from = getFromfolder(path);
            // Relies on the kind set by getFromfolder; for a path outside every route, 文書種類 keeps
            // its earlier value, and the initial "" is not a key.
            string[] folders = 回覧ルート[文書種類];
            if (Program.selectMode) {
                var 候補 = new List<KeyValuePair<string, string>>();
                foreach (string f in folders) {
                    if (f != from) 候補.Add(new KeyValuePair<string, string>(文書種類, f));
                }
                return 選択(path, 候補);
            }
            // With folders [1, 2, 3], from 2 gives i=1 and returns 3, while from 3 gives i=2, and
            // since 3 >= 3 the result is "". The result is also "" when the next folder does not
            // exist on disk.
            int i = Array.IndexOf(folders, from);
            if (i + 1 >= folders.Length || !Directory.Exists(folders[i + 1])) return "";
            return folders[i + 1];
        }

        // 回覧フォルダの外の文書を、どのルートのどのフォルダから回覧するか選ぶ
        public string getStartFolder(string path) {
            // Every folder of every route is offered, paired with its kind and listed in table
            // order.
            var 候補 = new List<KeyValuePair<string, string>>();
            foreach (var route in 回覧ルート) {
                foreach (string f in route.Value) 候補.Add(new KeyValuePair<string, string>(route.Key, f));
            }
            return 選択(path, 候補);
        }

        public string getDocumentKind() {
            return 文書種類;
        }

        // 開始で選んだフォルダ(未選択は "")、キャンセルや閉じた時は "/CANCEL"
        string 選択(string path, List<KeyValuePair<string, string>> 候補) {
            lbl文書.Text = path;
            cmb回覧先.Items.Clear();
            foreach (var c in 候補) cmb回覧先.Items.Add(c.Key + " : " + c.Value);
            // Any result other than OK, including closing the window, gives "/CANCEL", which is
            // kept distinct from "" for no selection.
            if (ShowDialog() != DialogResult.OK) return "/CANCEL";
            if (cmb回覧先.SelectedIndex < 0) return "";
            // Choosing an item also sets the kind, so a start folder picked from another route
            // switches 文書種類.
            文書種類 = 候補[cmb回覧先.SelectedIndex].Key;
            return 候補[cmb回覧先.SelectedIndex].Value;
        }
    }
}
