/*
 * Tests DataProviderXML against a fresh folder under the temp path. A tree of storages, groups and
 * entries is saved, found again under a fixed path and loaded back. Saving overwrites, and a
 * missing file loads as null. The install copy seeds the user copy only when none exists, and a
 * data folder that cannot be created raises an IOException. xUnit makes a new instance per test,
 * so each test gets its own _root, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using CompactPlusTextstorageEditorDataProvider;
using CompactPlusTextstorageEditorLibrary;
using Xunit;

public class DataProviderXMLTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "tsx_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, true);
    }

    // MI-01
    [Fact]
    public void MI01_TextStorageSavedAndLoadedAgain()
    {
        var provider = new DataProviderXML(_root);
        var manager = new StorageManager();
        var storage = new Storage("Schäden");
        var gruppe = new Gruppe("Rohrbruch");
        gruppe.Einträge.Add(new Eintrag("Längsriss"));
        gruppe.Einträge.Add(new Eintrag("Querriss"));
        storage.Gruppen.Add(gruppe);
        manager.Storages.Add(storage);

        provider.Save(manager);
        var path = provider.StoragePath();
        // The storage file lies in fixed subfolders below the root, so the expected path is built
        // from the same root.
        Assert.Equal(Path.Combine(_root, "Renveno GmbH", "Schadenskatalog Editor", "Storage", "TextStorage.cpp.xml"), path);

        var loaded = provider.Load(path);
        var s = Assert.Single(loaded.Storages);
        Assert.Equal("Schäden", s.Bezeichnung);
        var g = Assert.Single(s.Gruppen);
        Assert.Equal("Rohrbruch", g.Bezeichnung);
        Assert.Equal(new[] { "Längsriss", "Querriss" }, g.Einträge.Select(e => e.Bezeichnung));
    }

    [Fact]
    public void Load_MissingFileGivesNull_SaveReplacesOlderContent()
    {
        var provider = new DataProviderXML(_root);
        Assert.Null(provider.Load(Path.Combine(_root, "fehlt.xml")));

        var big = new StorageManager();
        big.Storages.Add(new Storage("A"));
        big.Storages.Add(new Storage("B"));
        provider.Save(big);
        var small = new StorageManager();
        small.Storages.Add(new Storage("C"));
        // Saving the one-storage manager after the two-storage one must leave only C, so Save
        // writes the whole file anew and does not merge.
        provider.Save(small);

        Assert.Equal(new[] { "C" }, provider.Load(provider.StoragePath()).Storages.Select(s => s.Bezeichnung));
    }

    [Fact]
    public void InitStandardStorage_CopiesInstallCopyOnlyWhenNoUserCopyExists()
    {
        var provider = new DataProviderXML(_root);
        var install = provider.StoragePathInstall();
        // The test notes whether an install copy already existed, so finally removes it only when
        // this test created it.
        var hadInstall = File.Exists(install);
        try
        {
            var m = new StorageManager();
            m.Storages.Add(new Storage("Auslieferung"));
            provider.Save(m);
            File.Copy(provider.StoragePath(), install, true);
            // With the user copy deleted, InitStandardStorage must take the install copy. The
            // second call, made after a user save, must keep Eigen.
            File.Delete(provider.StoragePath());

            provider.InitStandardStorage();
            Assert.Equal("Auslieferung", provider.Load(provider.StoragePath()).Storages.Single().Bezeichnung);

            var own = new StorageManager();
            own.Storages.Add(new Storage("Eigen"));
            provider.Save(own);
            provider.InitStandardStorage();
            Assert.Equal("Eigen", provider.Load(provider.StoragePath()).Storages.Single().Bezeichnung);
        }
        finally
        {
            if (!hadInstall) File.Delete(install);
        }
    }

    // A data folder that cannot be created (a file stands in its way) gives an error, not a storage
    // path relative to the working directory.
    [Fact]
    public void StoragePath_ThrowsWhenDataFolderCannotBeCreated()
    {
        // A file at _root blocks creating the folder. Dispose then finds no directory there, which
        // is why finally deletes the file itself.
        File.WriteAllText(_root, "");
        try
        {
            Assert.ThrowsAny<IOException>(() => new DataProviderXML(_root).StoragePath());
        }
        finally
        {
            File.Delete(_root);
        }
    }
}
