/*
 * Tests SQLiteDatastore against database files inside a TestInstallation folder. The tests cover
 * how a new database is set up, how the object cache behaves during create, read, save and delete,
 * links and log rows, the next lock Uid, upgrades from schema 1.1, refusal of a newer schema, and
 * numbered cyclic backups. Execute and Query open their own SQLite connections to the same file.
 * The tests use them to prepare old databases and to check what was actually written, without
 * going through the datastore.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.ViewModels;
using Xunit;

namespace MobileNfcReader.Tests
{
  /// <summary>
  /// xUnit creates a new instance for each test and disposes it afterwards, so each test gets its
  /// own TestInstallation.
  /// </summary>
  public class DatastoreTests : IDisposable
  {
    private readonly TestInstallation Installation = new TestInstallation();

    public void Dispose()
    {
      Installation.Dispose();
    }

    internal static void Execute(string path, string sql)
    {
      using (var connection = new SQLiteConnection("URI=file:" + path + ";"))
      {
        connection.Open();
        using (var command = new SQLiteCommand(sql, connection))
        {
          // The scripts passed in hold several INSERT and CREATE statements, and one command runs
          // all of them.
          command.ExecuteNonQuery();
        }
      }
    }

    internal static string[] Query(string path, string sql)
    {
      var values = new List<string>();
      using (var connection = new SQLiteConnection("URI=file:" + path + ";"))
      {
        connection.Open();
        using (var command = new SQLiteCommand(sql, connection))
        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            // Only the first column is read; NULL becomes null and any other value its string
            // form, so an integer column comes back as "255".
            values.Add(reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)));
          }
        }
      }
      return values.ToArray();
    }

    [Fact]
    public async Task NewInstallationHasThreeCategoriesAndOneRootGroup()
    {
      using (var datastore = new SQLiteDatastore(Installation.PathOf("New"), 0))
      {
        Assert.False(datastore.DidAlreadyExist);

        var categories = await datastore.GetAsync<CategoryViewModel>();
        // Ids are compared as strings in sorted order, so the three categories must have the ids
        // "0", "1" and "2".
        Assert.Equal(new[] { "0", "1", "2" }, categories.Select(c => ((IDatastoreObject)c).Id).OrderBy(id => id));

        var groups = await datastore.GetAsync<GroupViewModel>();
        Assert.Single(groups);
        Assert.Null(groups[0].ParentId);
      }
    }

    [Fact]
    public async Task CreateReadSaveAndDeleteGoThroughTheCache()
    {
      string path = Installation.PathOf("Crud");
      using (var datastore = new SQLiteDatastore(path, 0))
      {
        var template = new LockViewModel { Uid = "00000000AB", Name = "Front door", Parameter7 = "12" };
        template.StatusField.WriteLog = true;
        var created = await datastore.CreateAsync<LockViewModel>(template.GetData());
        Assert.NotNull(created.Id);
        // Assert.Same shows that a read right after a create returns the cached object itself.
        Assert.Same(created, await datastore.GetAsync<LockViewModel>(created.Id));

        created.Name = "Back door";
        await datastore.SaveAsync(created);
        // Flushing the cache makes the next read load from the file, so reloaded is a new object,
        // and an empty CompareTo shows that the saved name and fields survived the round trip.
        datastore.FlushCache();
        var reloaded = await datastore.GetAsync<LockViewModel>(created.Id);
        Assert.NotSame(created, reloaded);
        Assert.Empty(created.CompareTo(reloaded));

        await datastore.DeleteAsync(reloaded);
        // Deleting clears the object's Id, and the cache no longer returns it; the Query after
        // disposal confirms that the row is also gone from the file.
        Assert.Null(reloaded.Id);
        Assert.Null(await datastore.GetAsync<LockViewModel>(created.Id));
      }
      Assert.Empty(Query(path, "SELECT [Id] FROM [Lock];"));
    }

    [Fact]
    public async Task LinksAndForeignKeyRowsAreReadBack()
    {
      using (var datastore = new SQLiteDatastore(Installation.PathOf("Links"), 0))
      {
        var root = (await datastore.GetAsync<GroupViewModel>()).Single();
        var lockViewModel = await datastore.CreateAsync<LockViewModel>(new LockViewModel { Uid = "0000000001" }.GetData());

        await datastore.LinkAsync(root, lockViewModel);
        // Linked reads also return the cached instance, not a copy.
        Assert.Same(lockViewModel, (await datastore.GetLinkedAsync<LockViewModel>(root)).Single());
        await datastore.UnlinkAsync(root, lockViewModel);
        Assert.Empty(await datastore.GetLinkedAsync<LockViewModel>(root));

        var older = new LogViewModel { RecordIndex = 1, Action = 0, PermissionUid = "" };
        var newer = new LogViewModel { RecordIndex = 2, Action = 1, PermissionUid = "01 02 03 04 05 06 07 08 09 0A" };
        // Each log row is created under the lock, with the given timestamp stored in the LockId
        // foreign-key column.
        await datastore.CreateAsync(lockViewModel, older, new DateTime(2024, 5, 1, 8, 0, 0), "LockId");
        await datastore.CreateAsync(lockViewModel, newer, new DateTime(2024, 5, 2, 9, 30, 15), "LockId");
        datastore.FlushCache();

        // The logs come back ordered by TimeStamp with the newer record first, as the next asserts
        // check.
        var logs = await datastore.GetLinkedAsync<LogViewModel>(lockViewModel, "LockId", "TimeStamp", "-1");
        Assert.Equal(new[] { "2", "1" }, logs.Select(l => l.RecordIndexString));
        // The timestamp comes back to the second.
        Assert.Equal(new DateTime(2024, 5, 2, 9, 30, 15), logs[0].Timestamp);
        Assert.Equal("01 02 03 04 05 06 07 08 09 0A", logs[0].PermissionUid);
      }
    }

    [Fact]
    public async Task NextLockUidFollowsTheHighestUid()
    {
      using (var datastore = new SQLiteDatastore(Installation.PathOf("Uids"), 0))
      {
        // With no locks there is no next Uid.
        Assert.Null(datastore.NextLockUid());

        await datastore.CreateAsync(new LockViewModel { Uid = "00000000FF" });
        await datastore.CreateAsync(new LockViewModel { Uid = "0000000010" });
        // The highest Uid wins whatever the creation order: hexadecimal FF plus one is 100, padded
        // to ten digits as "0000000100".
        Assert.Equal("0000000100", datastore.NextLockUid());
      }
    }

    /// <summary>
    /// Version 1.1 is the 1.11 schema without LowBatteryFunction, with IsEmergencyOpeningEnabled and
    /// with hexadecimal record indices; its locks as that version wrote them.
    /// </summary>
    private static string Version11Database()
    {
      // The old database is built from the current create script by text replacement, so the test
      // depends on those exact strings appearing in DB-Create.sql.
      return File.ReadAllText("DB-Create.sql")
        .Replace("('Version', '1.11')", "('Version', '1.1')")
        .Replace("[LowBatteryFunction] TEXT", "[IsEmergencyOpeningEnabled] TEXT") + @"
INSERT INTO [Lock] ([Id], [Uid], [Name], [DeviceType], [StatusField], [AutomaticOpeningFunction], [ActivateOfficeFunction], [ActivateSound], [ExternalInputFunction], [ExternalOutputFunction], [AlarmResetFunction], [IsEmergencyOpeningEnabled])
VALUES (1, '0000000001', 'Low battery opens', '1', '65', '0', 'False', 'False', '0', '0', '0', 'False'), (2, '0000000002', 'Emergency opening', '1', '1', '0', 'False', 'False', '0', '0', '0', 'True');";
    }

    /// <summary>
    /// Version 1.1 stored record indices as hexadecimal text, here 00FF and 1A.
    /// </summary>
    private const string Version11Logs = @"
INSERT INTO [Lock_Log] ([LockId], [RecordIndex], [TimeStamp], [Action], [PermissionUid]) VALUES (1, '00FF', '2020-01-01 10:00:00', '0', ''), (1, '1A', '2020-01-01 11:00:00', '1', '');";

    [Fact]
    public async Task Version11DatabaseIsUpgradedBackedUpAndLoaded()
    {
      string path = Installation.PathOf("Old");
      Execute(path, Version11Database() + Version11Logs);

      using (var datastore = new SQLiteDatastore(path, 0))
      {
        Assert.True(datastore.DidAlreadyExist);
        // Bit 6 of the status field meant "opens on low battery" up to 1.3 and "emergency opening" from 1.4 on.
        var locks = (await datastore.GetAsync<LockViewModel>()).OrderBy(l => l.Uid).ToArray();
        Assert.Equal(new[] { 3, 0 }, locks.Select(l => (int)l.SelectedLowBatteryFunction.Key));
        // Lock 1's status 65 (64 + 1) loses bit 6 and becomes 1, and lock 2's emergency flag sets
        // bit 6, turning 1 into 65.
        Assert.Equal(new byte[] { 1, 65 }, locks.Select(l => l.StatusField.Value));
      }

      Assert.Equal(new[] { "1.11" }, Query(path, "SELECT [Value] FROM [Settings] WHERE [Key] = 'Version';"));
      // The hexadecimal indices are rewritten in decimal: 00FF becomes 255 and 1A becomes 26.
      Assert.Equal(new[] { "255", "26" }, Query(path, "SELECT [RecordIndex] FROM [Lock_Log] ORDER BY [Id];"));
      // The file as it was before the upgrade is kept in Backups under the database name plus
      // "_DBv" and the old version.
      Assert.True(File.Exists(Path.Combine(Installation.Folder, "Backups", "Old_DBv1.1.sqlite")));
    }

    [Fact]
    public void Version11DatabaseWithoutLogsIsUpgraded()
    {
      string path = Installation.PathOf("OldEmpty");
      Execute(path, Version11Database());

      // Opening the datastore is enough to run the upgrade, even with an empty Lock_Log table.
      new SQLiteDatastore(path, 0).Dispose();

      Assert.Equal(new[] { "1.11" }, Query(path, "SELECT [Value] FROM [Settings] WHERE [Key] = 'Version';"));
    }

    [Fact]
    public void NewerDatabaseIsRefused()
    {
      string path = Installation.PathOf("Newer");
      new SQLiteDatastore(path, 0).Dispose();
      // The current schema is created first, and then only its version entry is raised above 1.11.
      Execute(path, "UPDATE [Settings] SET [Value] = '1.12' WHERE [Key] = 'Version';");

      var exception = Assert.Throws<SQLiteDatastore.UpdateDbException>(() => new SQLiteDatastore(path, 0));
      Assert.Equal(SQLiteDatastore.UpdateDbResult.DbIsTooNew, exception.UpdateResult);
      // The refused file is left in place.
      Assert.True(File.Exists(path));
    }

    [Fact]
    public async Task CyclicBackupsAreNumberedAndTheOldestDropped()
    {
      string backups = Path.Combine(Installation.Folder, "Backups");
      Directory.CreateDirectory(backups);
      for (int i = 1; i <= 20; i++)
      {
        // Twenty empty placeholder backups, numbered 1 to 20, already exist before the backup
        // runs.
        File.WriteAllText(Path.Combine(backups, "Cyclic_" + i + ".sqlite"), "");
      }

      string path = Installation.PathOf("Cyclic");
      using (var datastore = new SQLiteDatastore(path, 0))
      {
        await datastore.CreateCyclicBackupAsync();

        // The reopened connection still deletes a lock's log records with the lock.
        var lockViewModel = await datastore.CreateAsync<LockViewModel>(new LockViewModel { Uid = "0000000001" }.GetData());
        await datastore.CreateAsync(lockViewModel, new LogViewModel { RecordIndex = 1, Action = 0, PermissionUid = "" }, DateTime.Now, "LockId");
        await datastore.DeleteAsync(lockViewModel);
      }
      Assert.Empty(Query(path, "SELECT [Id] FROM [Lock_Log];"));

      Assert.False(File.Exists(Path.Combine(backups, "Cyclic_1.sqlite")));
      Assert.True(File.Exists(Path.Combine(backups, "Cyclic_2.sqlite")));
      // The oldest number is removed and the new backup takes the next number, 21; unlike the
      // empty placeholders, it has content.
      Assert.True(new FileInfo(Path.Combine(backups, "Cyclic_21.sqlite")).Length > 0);
    }
  }
}
