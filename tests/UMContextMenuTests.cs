using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class UMContextMenuTests : IDisposable
{
    readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string model;

    public UMContextMenuTests()
    {
        model = Directory.CreateDirectory(Path.Combine(root, "my model")).FullName;
        File.WriteAllText(Path.Combine(model, "input.dat"), "");
        File.WriteAllText(Path.Combine(model, "other.dat"), "");
    }

    public void Dispose() => Directory.Delete(root, true);

    static ContextMenuStrip Menu(params string[] paths) => new UMContextMenu.UMContextMenu().GetMenu(paths);

    [Fact]
    public void MenuIsOfferedOnlyForOneModelFolderOrInputFile()
    {
        Assert.NotNull(Menu(model));
        Assert.NotNull(Menu(Path.Combine(model, "input.dat")));
        Assert.Null(Menu(root));
        Assert.Null(Menu(Path.Combine(model, "other.dat")));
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
}
