/*
 * Exercises FileHelper and DirectoryHelper on new folders under the temp path, each named by a
 * GUID. The first test chains write, copy over an existing file, move, XML load, byte read and
 * delete across three paths in one folder. The second builds a two-level tree that holds a
 * read-only file, then checks a recursive search and a recursive delete.
 */
using System;
using System.IO;
using System.Text;
using Melbevia.Retail.IntegrationAgent.Platform;
using Xunit;

public class FileHelperTests
{
    [Fact]
    public void FileHelperCopiesOverExistingMovesReadsAndDeletes()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each run works in a folder of its
        // own.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        string a = Path.Combine(dir, "a.xml"), b = Path.Combine(dir, "b.xml"), c = Path.Combine(dir, "c.xml");
        var files = new FileHelper();

        files.WriteByteArrayToFile(Encoding.UTF8.GetBytes("<Manifest/>"), a);
        files.WriteAllText(b, "old");
        // b already holds "old", so this copy must overwrite an existing file to succeed.
        Assert.True(files.CopyFile(a, b));
        Assert.True(files.MoveFile(b, c));

        Assert.False(files.Exists(b));
        // c holds a's content after copy then move, which shows the copy replaced "old".
        Assert.Equal("Manifest", files.LoadXmlFile(c).Name.LocalName);
        Assert.Equal("<Manifest/>", Encoding.UTF8.GetString(files.ReadFileToByteArray(c)));
        files.Delete(c);
        Assert.False(files.Exists(c));
    }

    [Fact]
    public void DirectoryHelperFindsFilesAndDeletesATreeRecursively()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var dirs = new DirectoryHelper();
        dirs.CreateDirectory(Path.Combine(root, "Bin", "App"));
        File.WriteAllText(Path.Combine(root, "Bin", "App", "x.dll"), "");
        File.WriteAllText(Path.Combine(root, "Bin", "y.dll"), "");
        // The read-only file makes the recursive delete below remove a file that a plain delete of
        // the tree could refuse.
        File.SetAttributes(Path.Combine(root, "Bin", "y.dll"), FileAttributes.ReadOnly);

        // AllDirectories counts x.dll in Bin/App and y.dll in Bin: 2.
        Assert.Equal(2, dirs.GetFiles(root, "*.dll", SearchOption.AllDirectories).Length);
        dirs.Delete(root, true);
        Assert.False(dirs.Exists(root));
    }
}
