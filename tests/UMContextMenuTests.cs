/*
 * Tests drive the UMContextMenu handler directly through GetMenu, with no shell, using a fresh
 * temporary model folder, a UM_LOG path and registry values pointing at the stub UM directory.
 * Each test builds a new handler through Menu and clicks an entry with PerformClick. It then reads
 * either the log written by the started program or the caption of the error box that a failed
 * click opens. The constructor prepares this state and Dispose deletes the temporary root.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UMContextMenuTests : IDisposable
{
    /// <summary>
    /// The key sits under HKEY_LOCAL_MACHINE, so the tests need rights to write there; the error
    /// test deletes it, and each constructor recreates it.
    /// </summary>
    const string Key = @"SOFTWARE\Wow6432Node\Universal Mechanism Software\UM\Version";
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own random root.
    /// </summary>
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string model;
    readonly string log;

    public UMContextMenuTests()
    {
        model = Directory.CreateDirectory(Path.Combine(root, "my model")).FullName;
        File.WriteAllText(Path.Combine(model, "input.dat"), "");
        File.WriteAllText(Path.Combine(model, "other.dat"), "");
        log = Path.Combine(root, "log");
        Environment.SetEnvironmentVariable("UM_LOG", log);
        // Resolved from the working directory, four levels up.
        SetKeys(Path.GetFullPath("../../../../stubs/UM/"));
    }

    public void Dispose() => Directory.Delete(root, true);

    static ContextMenuStrip Menu(params string[] paths) => new UMContextMenu.UMContextMenu().GetMenu(paths);

    static void SetKeys(string applicationPath)
    {
        using (var key = Registry.LocalMachine.CreateSubKey(Key))
        {
            key.SetValue("ApplicationPath", applicationPath);
            key.SetValue("UMInputAppName", "UMInput.exe");
            key.SetValue("UMSimulAppName", "UMSimul.exe");
        }
    }

    /// <summary>
    /// What the started program wrote to UM_LOG, waiting up to three seconds for it.
    /// </summary>
    string Log()
    {
        // Polls at most 30 times at 100 ms, about three seconds, and stops early once the log
        // exists and is not empty.
        for (int wait = 0; wait < 30 && !(File.Exists(log) && new FileInfo(log).Length > 0); wait++)
            Thread.Sleep(100);
        // Returns an empty string when nothing was ever started.
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    /// <summary>
    /// Clicks the entry and returns the caption of the error box that it shows, closing the box.
    /// </summary>
    string ErrorCaption(int entry)
    {
        string caption = null;
        // A Windows Forms timer ticks on this thread's message loop, so it fires only while the
        // click is still pumping messages for an open form.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            if (Application.OpenForms.Count == 0)
                return;
            timer.Stop();
            caption = Application.OpenForms[0].Text;
            Application.OpenForms[0].Close();
        };
        timer.Start();
        // The caption stays null if no form opened.
        Menu(model).Items[entry].PerformClick();
        return caption;
    }

    [Fact]
    public void MenuIsOfferedOnlyForOneModelFolderOrInputFile()
    {
        Assert.NotNull(Menu(model));
        Assert.NotNull(Menu(Path.Combine(model, "input.dat")));
        Assert.Null(Menu(root));
        Assert.Null(Menu(Path.Combine(model, "other.dat")));
        // Each path alone gets a menu, but together they get none.
        Assert.Null(Menu(model, Path.Combine(model, "input.dat")));
    }

    [Fact]
    public void MenuHoldsBothEntriesBetweenSeparators()
    {
        var items = Menu(model).Items;
        Assert.Equal(4, items.Count);
        Assert.IsType<ToolStripSeparator>(items[0]);
        Assert.Equal("Открыть в UM Input ", items[1].Text);
        Assert.NotNull(items[1].Image);
        Assert.Equal("Открыть в UM Simulation ", items[2].Text);
        Assert.NotNull(items[2].Image);
        Assert.IsType<ToolStripSeparator>(items[3]);
    }

    [Fact]
    public void UMInputEntryStartsUMInputWithTheFolder()
    {
        Menu(model).Items[1].PerformClick();
        // The log holds the program name, then the path, one per line.
        Assert.Equal("UMInput.exe\n" + model + "\n", Log());
    }

    [Fact]
    public void UMSimulationEntryStartsUMSimulWithTheInputFile()
    {
        string input = Path.Combine(model, "input.dat");
        Menu(input).Items[2].PerformClick();
        Assert.Equal("UMSimul.exe\n" + input + "\n", Log());
    }

    [Fact]
    public void FailedClickShowsErrorBoxAndStartsNothing()
    {
        Registry.LocalMachine.DeleteSubKeyTree(Key);
        Assert.Equal("Ошибка", ErrorCaption(1));
        // Only UMInput.exe exists under bin, so entry 2 fails with the plain caption.
        SetKeys(root + "/");
        Directory.CreateDirectory(Path.Combine(root, "bin"));
        File.WriteAllText(Path.Combine(root, "bin", "UMInput.exe"), "");
        Assert.Equal("Ошибка", ErrorCaption(2));
        File.WriteAllText(Path.Combine(root, "bin", "UMSimul.exe"), "");
        // Once UMSimul.exe exists as an empty file, the caption names the program.
        Assert.Equal("Ошибка запуска UMSimul.exe", ErrorCaption(2));
        // None of the failed clicks wrote to the log.
        Assert.Equal("", Log());
    }
}
