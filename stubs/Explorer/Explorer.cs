// Stand-in for Windows Explorer: its arguments are the selected items' paths. It shows them in a window,
// and on a right click there the UMContextMenu handler's menu, asked for only where the handler's
// associations cover every selected item, as the shell does for a registered handler.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.Enums;

static class Explorer
{
    [STAThread]
    static void Main(string[] paths)
    {
        var handler = new UMContextMenu.UMContextMenu();
        var associations = handler.GetType().GetCustomAttributes(typeof(COMServerAssociationAttribute), true).Cast<COMServerAssociationAttribute>();
        bool covered = paths.All(path => associations.Any(association => association.AssociationType == AssociationType.Directory
            ? Directory.Exists(path)
            : File.Exists(path) && association.Associations.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)));

        var window = new Form { Text = "Explorer" };
        var selection = new Label { Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, paths) };
        selection.MouseClick += (sender, e) =>
        {
            var menu = covered && e.Button == MouseButtons.Right ? handler.GetMenu(paths) : null;
            if (menu != null)
                menu.Show(selection, e.Location);
        };
        window.Controls.Add(selection);
        Application.Run(window);
    }
}
