using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.ViewModels;
using Xunit;

namespace MobileNfcReader.Tests
{
  /// <summary>
  /// One installation for the program's singletons, loaded the way the program starts it.
  /// </summary>
  public sealed class LoadedInstallation : IAsyncLifetime
  {
    private readonly TestInstallation Installation = new TestInstallation();

    public string Path { get; private set; }

    public async Task InitializeAsync()
    {
      Path = Installation.PathOf("Main");
      using (var datastore = new SQLiteDatastore(Path, 0))
      {
        await datastore.CreateAsync<LockViewModel>(new LockViewModel { Uid = "0000000001", Name = "Front door" }.GetData());
      }
      DatastoreTests.Execute(Path, @"
INSERT INTO [Permission] ([Id], [Uid], [FirstName], [LastName], [IsVirgin]) VALUES (1, '00 00 00 00 00 00 00 00 00 2A', 'Ada', 'Lovelace', 'False'), (2, '00 00 00 00 00 00 00 00 00 2B', 'Alan', 'Turing', 'True');
INSERT INTO [Attribute] ([Id], [CategoryId], [Value]) VALUES (1, 0, 'Red');
INSERT INTO [Permission_Attribute] ([PermissionId], [AttributeId]) VALUES (1, 1);
INSERT INTO [Lock_Permission] ([LockId], [PermissionId]) VALUES (1, 1);
INSERT INTO [Group] ([Id], [Name], [ParentId]) VALUES (2, 'Floor 1', 1);
INSERT INTO [Group_Lock] ([GroupId], [LockId]) VALUES (2, 1);
INSERT INTO [Group_Permission] ([GroupId], [PermissionId]) VALUES (1, 1);
INSERT INTO [PredefinedName] ([Name]) VALUES ('Janitor');");

      MainViewModel.Instance.InstallationPath = Path;
      await MainViewModel.Instance.InitializeAsync();
    }

    public Task DisposeAsync()
    {
      MainViewModel.Instance.Datastore.Dispose();
      Installation.Dispose();
      return Task.CompletedTask;
    }
  }

  [CollectionDefinition("Loaded installation")]
  public class LoadedInstallationCollection : ICollectionFixture<LoadedInstallation>
  {
  }

  [Collection("Loaded installation")]
  public class MainViewModelTests
  {
    private readonly LoadedInstallation Loaded;

    public MainViewModelTests(LoadedInstallation loaded)
    {
      Loaded = loaded;
    }

    private static MainViewModel Main
    {
      get { return MainViewModel.Instance; }
    }

    /// <summary>
    /// Runs a command whose work goes on asynchronously and waits for the event that ends it.
    /// </summary>
    private static void RunUntil(Action<Action> subscribe, Action<Action> unsubscribe, System.Windows.Input.ICommand command)
    {
      var done = new TaskCompletionSource<bool>();
      Action handler = () => done.TrySetResult(true);
      subscribe(handler);
      try
      {
        Assert.True(command.CanExecute(null));
        command.Execute(null);
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "The command did not finish.");
      }
      finally
      {
        unsubscribe(handler);
      }
    }

    [Fact]
    public void StartLoadsTheInstallation()
    {
      Assert.Equal(3, Main.Categories.Count);
      var permission = Main.Permissions.Single(p => p.FullName == "Ada Lovelace");
      Assert.Equal("Red", permission.SelectedAttributeByCategoryId["0"].Value);
      Assert.Same(Main.Attributes.Single(a => a.Value == "Red"), permission.SelectedAttributeByCategoryId["0"]);

      var frontDoor = Main.Locks.Single(l => l.Uid == "0000000001");
      Assert.Same(permission, frontDoor.Permissions.Single());
      Assert.Equal(1, permission.LinkedLocksCount);

      var root = Main.RootGroup.Single();
      var floor = root.ChildGroups.Single();
      Assert.Same(root, floor.Parent);
      Assert.Same(frontDoor, floor.Locks.Single());
      Assert.Contains(ManagePredefinedNamesViewModel.Instance.PredefinedNames, n => n.Name == "Janitor");

      try
      {
        frontDoor.IsSelected = true;
        Assert.True(permission.IsLinkedLockSelected);
        Main.CurrentGroupOfInterest = floor;
        Assert.False(permission.IsLinkedLockSelected);
        Assert.True(permission.IsLinkedGroupSelected);
      }
      finally
      {
        frontDoor.IsSelected = false;
        Main.CurrentGroupOfInterest = null;
      }
    }

    [Fact]
    public void LogRecordsNameTheStoredPermission()
    {
      Assert.Equal("Ada Lovelace", new LogViewModel { PermissionUid = "00 00 00 00 00 00 00 00 00 2A" }.PermissionName);
      Assert.Equal("", new LogViewModel { PermissionUid = "00 00 00 00 00 00 00 00 00 99" }.PermissionName);
      Assert.Equal("", new LogViewModel { PermissionUid = "" }.PermissionName);
    }

    [Fact]
    public void AttributesAreRenamedAndAddedThroughTheirScreen()
    {
      var screen = ManageAttributesViewModel.Instance;
      string answer = null;
      Action<string, RenameViewModel.RenameOptionType> dialog = (oldName, option) => screen.NewName = answer;
      screen.ShowRenameDialog += dialog;
      try
      {
        screen.Initialize();
        screen.SelectedCategory = Main.CategoryById["1"];

        answer = "Department";
        RunUntil(h => screen.CategoriesChanged += h, h => screen.CategoriesChanged -= h, screen.RenameCategory);
        Assert.Equal(new[] { "Department" }, DatastoreTests.Query(Loaded.Path, "SELECT [Name] FROM [Category] WHERE [Id] = 1;"));

        answer = "Sales";
        RunUntil(h => screen.AttributesChanged += h, h => screen.AttributesChanged -= h, screen.AddAttribute);
        var sales = Main.Attributes.Single(a => a.Value == "Sales");
        Assert.Equal("1", sales.CategoryId);
        Assert.Contains(sales, screen.Attributes);
        Assert.Equal(new[] { "1" }, DatastoreTests.Query(Loaded.Path, "SELECT [CategoryId] FROM [Attribute] WHERE [Value] = 'Sales';"));

        // A cancelled dialog changes nothing.
        answer = null;
        screen.SelectedAttribute = sales;
        screen.RenameAttribute.Execute(null);
        Assert.Equal("Sales", sales.Value);
      }
      finally
      {
        screen.ShowRenameDialog -= dialog;
      }
    }

    [Fact]
    public void PredefinedNamesAreAddedAndRenamedThroughTheirScreen()
    {
      var screen = ManagePredefinedNamesViewModel.Instance;
      string answer = null;
      Action<string, RenameViewModel.RenameOptionType> dialog = (oldName, option) => screen.NewName = answer;
      screen.ShowRenameDialog += dialog;
      try
      {
        answer = "Caretaker";
        RunUntil(h => screen.PredefinedNamesChanged += h, h => screen.PredefinedNamesChanged -= h, screen.AddPredefinedName);
        Assert.Null(screen.SelectedPredefinedName);
        Assert.False(screen.RenamePredefinedName.CanExecute(null));

        screen.SelectedPredefinedName = screen.PredefinedNames.Single(n => n.Name == "Caretaker");
        answer = "Gardener";
        RunUntil(h => screen.PredefinedNamesChanged += h, h => screen.PredefinedNamesChanged -= h, screen.RenamePredefinedName);
        Assert.Contains(screen.PredefinedNames, n => n.Name == "Gardener");
        Assert.Equal(new[] { "Gardener", "Janitor" }, DatastoreTests.Query(Loaded.Path, "SELECT [Name] FROM [PredefinedName] ORDER BY [Name];"));
      }
      finally
      {
        screen.ShowRenameDialog -= dialog;
      }
    }

    [Fact]
    public void RenameDialogRefusesEmptyAndDuplicateNames()
    {
      var attributes = ManageAttributesViewModel.Instance;
      attributes.Initialize();
      attributes.SelectedCategory = Main.CategoryById["0"];
      attributes.SelectedAttribute = attributes.Attributes.Single(a => a.Value == "Red");

      var rename = new RenameViewModel("Red", RenameViewModel.RenameOptionType.CheckForDuplicateAttributeExceptSelected);
      Assert.False(rename.HasErrors);
      Assert.True(rename.Save.CanExecute(null));

      rename.NewName = "   ";
      Assert.True(rename.HasErrors);
      Assert.False(rename.Save.CanExecute(null));
      rename.NewName = "Re;d";
      Assert.True(rename.HasErrors);
      rename.NewName = "Green";
      Assert.False(rename.HasErrors);

      Assert.True(new RenameViewModel(" Red ", RenameViewModel.RenameOptionType.CheckForDuplicateAttribute).HasErrors);
      Assert.True(new RenameViewModel("Category 1", RenameViewModel.RenameOptionType.CheckForDuplicateCategory).HasErrors);
      Assert.True(new RenameViewModel("Janitor", RenameViewModel.RenameOptionType.CheckForDuplicatePredefinedName).HasErrors);
      Assert.False(new RenameViewModel("Janitor", RenameViewModel.RenameOptionType.Other).HasErrors);

      bool? canceled = null;
      rename.CloseRequest += isCanceled => canceled = isCanceled;
      rename.Save.Execute(null);
      Assert.False(canceled);
      rename.Cancel.Execute(null);
      Assert.True(canceled);
    }

    [Fact]
    public void GroupPickerWorksOnACopyOfTheTree()
    {
      var floor = Main.RootGroup.Single().ChildGroups.Single();
      var picker = new SelectGroupViewModel(floor);

      var rootCopy = picker.RootGroup.Single();
      var floorCopy = rootCopy.ChildGroups.Single();
      Assert.NotSame(Main.RootGroup.Single(), rootCopy);
      Assert.True(floorCopy.IsSelected);
      Assert.False(floor.IsSelected);

      picker.SelectedGroup = rootCopy;
      Assert.True(rootCopy.IsSelected);
      Assert.False(floorCopy.IsSelected);
      Assert.True(picker.IsGroupSelected[rootCopy]);

      bool closed = false;
      picker.CloseWindowRequest += () => closed = true;
      Assert.True(picker.IsCanceled);
      picker.Select.Execute(null);
      Assert.True(closed);
      Assert.False(picker.IsCanceled);
      Assert.Equal(Main.RootGroup.Single().Id, picker.SelectedGroup.Id);
    }

    [Fact]
    public async Task PermissionImportCreatesOrUpdatesByUidAndLinksAttributes()
    {
      await Main.ImportPermissionsAsync(new List<IReadOnlyDictionary<string, string>>
      {
        new Dictionary<string, string> { { "Uid", "0000000000000000002B" }, { "LastName", "Turing" }, { "FirstName", "Alan M." }, { "Category0", "Blue" }, { "Category1", "" }, { "Category2", "" } },
        new Dictionary<string, string> { { "Uid", "0000000000000000FFFF" }, { "LastName", "Hopper" }, { "FirstName", "Grace" } }
      });

      var alan = Main.Permissions.Single(p => p.Uid == "00 00 00 00 00 00 00 00 00 2B");
      Assert.Equal("Alan M. Turing", alan.FullName);
      Assert.Equal("Blue", alan.SelectedAttributeByCategoryId["0"].Value);
      var grace = Main.Permissions.Single(p => p.Uid == "00 00 00 00 00 00 00 00 FF FF");
      Assert.Equal("Grace Hopper", grace.FullName);

      Assert.Equal(new[] { "Alan M." }, DatastoreTests.Query(Loaded.Path, "SELECT [FirstName] FROM [Permission] WHERE [Id] = 2;"));
      Assert.Equal(new[] { "Blue" }, DatastoreTests.Query(Loaded.Path, "SELECT [Value] FROM [Attribute] JOIN [Permission_Attribute] ON [AttributeId] = [Attribute].[Id] WHERE [PermissionId] = 2;"));
      Assert.Equal(2, Main.Permissions.Count(p => p.FullName.EndsWith("Turing") || p.FullName == "Grace Hopper"));
    }
  }
}
