/*
 * Builds the main window shown with no arguments: a fully expanded tree with one node per route
 * kind, holding that route's folders in order, and a title that includes Program.version.
 */
using System.Drawing;
using System.Windows.Forms;

namespace 電子文書toNextFolder
{
    // 引数なしで起動した時のメイン画面。構成.txt の回覧ルートを文書種類ごとに表示する
    public class Form1 : Form
    {
        public Form1() {
            Text = "電子文書toNextFolder " + Program.version;
            ClientSize = new Size(460, 300);
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            foreach (var route in Folder.回覧ルート) {
                TreeNode node = tree.Nodes.Add(route.Key);
                foreach (string f in route.Value) node.Nodes.Add(f);
            }
            tree.ExpandAll();
            Controls.Add(tree);
        }
    }
}
