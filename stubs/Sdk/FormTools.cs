// Stand-in for the connector host's SDK: the host's choose-from-list dialog.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// Dialogs the host offers to its connectors.
    /// </summary>
    public class FormTools : IFormTools
    {
        /// <summary>
        /// A dialog with a prompt, a list (named "items") and OK/Cancel buttons ("ok", "cancel").
        /// </summary>
        public ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<string> descriptions, out string selected_item, string initial_item, IWin32Window owner)
        {
            selected_item = null;
            using (var form = new Form { Text = title, Width = 360, Height = 320, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, MaximizeBox = false })
            {
                var list = new ListBox { Name = "items", Dock = DockStyle.Fill, IntegralHeight = false };
                var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.AddRange(new Control[] { ok, cancel });
                list.Items.AddRange((items ?? Enumerable.Empty<string>()).Cast<object>().ToArray());
                list.SelectedItem = initial_item;
                list.DoubleClick += (sender, e) => ok.PerformClick();
                form.Controls.Add(list);
                form.Controls.Add(new Label { Text = prompt, Dock = DockStyle.Top, Visible = !string.IsNullOrEmpty(prompt) });
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog(owner) != DialogResult.OK || list.SelectedItem == null)
                    return ActionResult.Cancel;

                selected_item = (string)list.SelectedItem;
                return ActionResult.Success;
            }
        }
    }
}
