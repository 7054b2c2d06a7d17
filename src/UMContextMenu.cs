/*
 * Adds two commands to the Explorer context menu for .dat files and folders, opening the selection
 * in the UM Input or UM Simulation programs. CanShowMenu runs first: it decides whether the menu
 * appears and stores the single selected path in globalSelectedItem. The click handlers then read
 * that path. On each click, GetRegistryValues reads the install location from HKLM and builds both
 * executable paths before the process is started.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SharpShell.SharpContextMenu;
using SharpShell.Attributes;
using SharpShell.Enums;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;

namespace UMContextMenu
{
    /// <summary>
    /// The associations cover every .dat file and every directory, so CanShowMenu does the narrower
    /// filtering.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.ClassOfExtension, ".dat")]
    [COMServerAssociation(AssociationType.Directory)]
    public class UMContextMenu : SharpContextMenu
    {
        #region Сообщения
        private string ContextMenuTextUMInput = "Открыть в UM Input ";
        private string ContextMenuTextUMSimul = "Открыть в UM Simulation ";

        /// <summary>
        /// Shown when the key cannot be opened, and also when the keys exist but either executable
        /// is not on disk.
        /// </summary>
        private string ErrorOpenRegKey = "Ключи реестра не найдены. Для устранения ошибки рекомендуется переустановить UM.";

        private string CaptionErrorRun = "Ошибка";
        private string ErrorRunUMInput = "Ошибка запуска UMInput.exe";
        private string ErrorRunUMSimul = "Ошибка запуска UMSimul.exe";
        #endregion

        private string globalInputPath = string.Empty;
        private string globalSimulPath = string.Empty;
        /// <summary>
        /// Written only by CanShowMenu and read by the click handlers, so it holds whatever was
        /// selected when the menu was last offered.
        /// </summary>
        private string globalSelectedItem = string.Empty;

        /// <summary>
        /// Можно ли показать контекстное меню.
        /// </summary>
        protected override bool CanShowMenu()
        {
            // A multi-selection or an empty selection never shows the menu.
            if (SelectedItemPaths.Count() == 1)
            {
                globalSelectedItem = SelectedItemPaths.First();
                if (Directory.Exists(globalSelectedItem))
                {
                    // A folder qualifies only if it directly contains input.dat, and that folder
                    // path is what gets passed to the programs.
                    return File.Exists(globalSelectedItem + "\\input.dat");
                }
                else
                {
                    // CompareTo is case-sensitive, so "input.dat" qualifies while "Input.dat" does
                    // not.
                    return Path.GetFileNameWithoutExtension(globalSelectedItem).CompareTo("input") == 0;
                }
                
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// Создать контекстное меню.
        /// </summary>
        protected override ContextMenuStrip CreateMenu()
        {
            //  Создаём контекстное меню
            var contextMenu = new ContextMenuStrip();

            //  Добавляем опции меню
            ToolStripMenuItem openInUMInput = new ToolStripMenuItem() { Text = ContextMenuTextUMInput, Image = Properties.Resources.UMInput.ToBitmap() };
            ToolStripMenuItem openInUMSimul = new ToolStripMenuItem() { Text = ContextMenuTextUMSimul, Image = Properties.Resources.UMSimul.ToBitmap() };

            // Добавляем события
            openInUMInput.Click += (sender, args) => OpenInInput();
            openInUMSimul.Click += (sender, args) => OpenInSimul();

            // Настраиваем элементы меню
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.Add(openInUMInput);
            contextMenu.Items.Add(openInUMSimul);
            contextMenu.Items.Add(new ToolStripSeparator());

            //  Возвращаем меню
            return contextMenu;
        }

        private bool GetRegistryValue(string aFolder, string aKey, out string aValue)
        {
            aValue = string.Empty;

            // Returns true whenever the key opens, even if the named value is absent.
            RegistryKey openSubKey = Registry.LocalMachine.OpenSubKey(aFolder);
            if (openSubKey != null)
            {
                aValue = (string)openSubKey.GetValue(aKey);
                openSubKey.Close();
                return true;
            }
            return false;
        }

        private bool GetRegistryValues()
        {
            string keyValueAppPath = string.Empty;
            string keyValueUMInputAppName = string.Empty;
            string keyValueUMSimulAppName = string.Empty;

            // On a 64-bit OS this yields "SOFTWARE\Wow6432Node\Universal Mechanism
            // Software\UM\Version", and on a 32-bit OS it yields "SOFTWARE\Universal Mechanism
            // Software\UM\Version".
            string subFolder = "SOFTWARE" + (Environment.Is64BitOperatingSystem ? "\\Wow6432Node\\" : "\\") + "Universal Mechanism Software\\UM\\Version";

            // The && chain stops at the first key that fails to open, leaving the remaining out
            // values empty.
            if (GetRegistryValue(subFolder, "ApplicationPath", out keyValueAppPath) &&
                GetRegistryValue(subFolder, "UMInputAppName", out keyValueUMInputAppName) &&
                GetRegistryValue(subFolder, "UMSimulAppName", out keyValueUMSimulAppName))
            {
                // ApplicationPath is expected to end with a separator, for example "C:\UM\" +
                // "bin\" + "UMInput.exe" gives "C:\UM\bin\UMInput.exe".
                globalInputPath = keyValueAppPath + "bin\\" + keyValueUMInputAppName;
                globalSimulPath = keyValueAppPath + "bin\\" + keyValueUMSimulAppName;
                // Both executables must exist, even though a click launches only one of them.
                return (File.Exists(globalInputPath) && File.Exists(globalSimulPath));
            }
            return false;            
        }

        private void OpenInInput()
        {
            // The registry is read again on every click, so reinstalling takes effect without
            // restarting Explorer.
            if (GetRegistryValues())
            {
                try
                {
                    // The quotes keep a path containing spaces as one argument.
                    Process.Start(globalInputPath, "\"" + globalSelectedItem + "\"");
                }
                catch (Exception _ex)
                {
                    // The full exception text, including the stack trace, is shown to the user.
                    MessageBox.Show(_ex.ToString(), ErrorRunUMInput, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                
            }
            else
            {                
                MessageBox.Show(ErrorOpenRegKey, CaptionErrorRun, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This mirrors OpenInInput except for the target executable and the error caption.
        /// </summary>
        private void OpenInSimul()
        {
            if (GetRegistryValues())
            {
                try
                {
                    Process.Start(globalSimulPath, "\"" + globalSelectedItem + "\"");
                }
                catch (Exception _ex)
                {
                    MessageBox.Show(_ex.ToString(), ErrorRunUMSimul, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(ErrorOpenRegKey, CaptionErrorRun, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
