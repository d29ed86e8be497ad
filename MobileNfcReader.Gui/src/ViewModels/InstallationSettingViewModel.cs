/*
 * Holds one key/value pair for the datastore table "Settings", implementing the interface with
 * public members rather than explicit ones.
 */
namespace MobileNfcReader.Gui.ViewModels
{
    using System.Collections.Generic;

    using MobileNfcReader.Gui.Models;

    /// <summary>
    /// It does not derive from ViewModel and uses plain auto-properties, so edits raise no change
    /// notification.
    /// </summary>
    internal class InstallationSettingViewModel : IDatastoreObject
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        #region IDatastoreObject Methods

        public string Table
        {
            get { return "Settings"; }
        }

        public IReadOnlyDictionary<string, string> GetData()
        {
            // Id is not in the map; SetData below reads back Key and Value, skipping any that are
            // absent.
            return new Dictionary<string, string>
                   {
                       { "Key", Key },
                       { "Value", Value }
                   };
        }

        public void SetData(IReadOnlyDictionary<string, string> data)
        {
            if (data.ContainsKey("Key"))
            {
                Key = data["Key"];
            }
            if (data.ContainsKey("Value"))
            {
                Value = data["Value"];
            }
        }

        #endregion
    }
}
