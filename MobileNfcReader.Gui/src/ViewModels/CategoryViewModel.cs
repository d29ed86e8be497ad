/*
 * Holds a category's Name for the datastore table "Category" as a one-entry dictionary keyed
 * "Name", notifying on changes.
 */
namespace MobileNfcReader.Gui.ViewModels
{
    using System.Collections.Generic;

    using MobileNfcReader.Gui.Models;

    internal class CategoryViewModel : ViewModel, IDatastoreObject
    {
        /// <summary>
        /// Equal values return before OnPropertyChanged, so reassigning the same name raises
        /// nothing.
        /// </summary>
        public string Name { get { return BackingFieldName; } set { if (BackingFieldName == value) { return; } BackingFieldName = value; OnPropertyChanged(nameof(Name)); } }
        private string BackingFieldName;

        #region IDatastoreObject Methods

        string IDatastoreObject.Id { get; set; }

        string IDatastoreObject.Table => "Category";

        IReadOnlyDictionary<string, string> IDatastoreObject.GetData()
        {
            return new Dictionary<string, string>
                   {
                       { "Name", Name }
                   };
        }

        void IDatastoreObject.SetData(IReadOnlyDictionary<string, string> data)
        {
            // Without a "Name" key the current name is kept; a key holding null sets Name to null.
            if (data.ContainsKey("Name"))
            {
                Name = data["Name"];
            }
        }

        #endregion
    }
}
