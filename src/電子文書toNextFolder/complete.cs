/*
 * Builds a fixed-size notice centered on the screen and titled 回覧完了 that names the circulated
 * document; its single OK button is also the Enter key and returns DialogResult.OK when the form
 * is shown modally.
 */
using System.Drawing;
using System.Windows.Forms;

namespace 電子文書toNextFolder
{
    // 文書の回覧が済んだことを知らせる
    public class complete : Form
    {
        public complete(string name) {
            Text = "回覧完了";
            ClientSize = new Size(400, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label lbl = new Label { Text = name + " を回覧しました。" };
            lbl.SetBounds(10, 10, 380, 40);
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOK.SetBounds(160, 55, 80, 25);
            AcceptButton = btnOK;
            Controls.AddRange(new Control[] { lbl, btnOK });
        }
    }
}
