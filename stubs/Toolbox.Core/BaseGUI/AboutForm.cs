// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Toolbox.Core.BaseGUI
{
    /// <summary>
    /// The About dialog: the icon, the text, the version, the author and the e-mail. The text is
    /// HTML and is shown as plain text, without a browser control.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm(string title, string text, string version, string email, string author, Image icon)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 320);
            MaximizeBox = false;
            MinimizeBox = false;

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var textBox = new TextBox
            {
                Text = HtmlToText(text) + "\r\n\r\n" + version + "\r\n" + author + "\r\n" + email,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill
            };
            var picture = new PictureBox { Image = icon, SizeMode = PictureBoxSizeMode.Zoom, Width = 64, Dock = DockStyle.Left };
            Controls.Add(textBox);
            Controls.Add(picture);
            Controls.Add(okButton);
            AcceptButton = okButton;
            ActiveControl = okButton;
        }

        /// <summary>
        /// Headings, paragraphs and line breaks end a line; other tags are dropped and entities
        /// decoded.
        /// </summary>
        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html ?? "", @"\s*</(h\d|p)>\s*|\s*<br\s*/?>\s*", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
