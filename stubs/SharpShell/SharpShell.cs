// Stand-in for the SharpShell library: only what UMContextMenu uses, and GetMenu, which does what the
// shell does through SharpShell's COM side (hands the handler the selection and takes its menu). No COM.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SharpShell.Enums;

namespace SharpShell.Enums
{
    public enum AssociationType { ClassOfExtension, Directory }
}

namespace SharpShell.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }
        public string[] Associations { get; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public IEnumerable<string> SelectedItemPaths { get; private set; }

        /// <summary>
        /// Keeps the selection, then returns the handler's menu, or null where it shows none.
        /// </summary>
        public ContextMenuStrip GetMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths;
            return CanShowMenu() ? CreateMenu() : null;
        }

        protected abstract bool CanShowMenu();
        protected abstract ContextMenuStrip CreateMenu();
    }
}
