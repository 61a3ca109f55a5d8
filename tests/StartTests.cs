using System;
using System.IO;
using Xunit;

public class StartTests
{
    // Program.Main refuses to start without bass.dll beside it; the build must place it there.
    [Fact]
    public void BassLibraryIsBesideTheProgram()
    {
        string folder = Path.GetDirectoryName(new Uri(typeof(fmloader.frmMain).Assembly.CodeBase).LocalPath);
        Assert.True(File.Exists(Path.Combine(folder, "bass.dll")));
    }
}
