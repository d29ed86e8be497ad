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
  public class DatastoreTests : IDisposable
  {
    private readonly TestInstallation Installation = new TestInstallation();

    public void Dispose()
    {
      Installation.Dispose();
    }

    [Fact]
    public async Task NewInstallationHasThreeCategoriesAndOneRootGroup()
    {
      using (var datastore = new SQLiteDatastore(Installation.PathOf("New"), 0))
      {
        Assert.False(datastore.DidAlreadyExist);

        var categories = await datastore.GetAsync<CategoryViewModel>();
        Assert.Equal(new[] { "0", "1", "2" }, categories.Select(c => ((IDatastoreObject)c).Id).OrderBy(id => id));

        var groups = await datastore.GetAsync<GroupViewModel>();
        Assert.Single(groups);
        Assert.Null(groups[0].ParentId);
      }
    }
  }
}
