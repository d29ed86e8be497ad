/*
 * Holds an attribute's category id and value for the datastore table "Attribute", raising change
 * notification on edits. GetData and SetData use the same two keys, so output of one can be fed
 * back into the other.
 */
using System.Collections.Generic;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;

namespace MobileNfcReader.Gui.ViewModels
{
    public class AttributeViewModel : ViewModel, IDatastoreObject
    {
        /// <summary>
        /// The setter returns early on an equal string, so OnPropertyChanged is called only for
        /// real changes.
        /// </summary>
        public string CategoryId { get { return BackingFieldCategoryId; } set { if (BackingFieldCategoryId == value) { return; } BackingFieldCategoryId = value; OnPropertyChanged(nameof(CategoryId)); } }
        private string BackingFieldCategoryId;

        public string Value { get { return BackingFieldValue; } set { if (BackingFieldValue == value) { return; } BackingFieldValue = value; OnPropertyChanged(nameof(Value)); } }
        private string BackingFieldValue;

        #region IDatastoreObject Methods

        string IDatastoreObject.Id { get; set; }

        string IDatastoreObject.Table => "Attribute";

        IReadOnlyDictionary<string, string> IDatastoreObject.GetData()
        {
            return new Dictionary<string, string>
                   {
                       { "CategoryId", CategoryId },
                       { "Value", Value }
                   };
        }

        void IDatastoreObject.SetData(IReadOnlyDictionary<string, string> data)
        {
            // A missing key leaves the current value untouched, so a partial dictionary updates
            // only the fields it carries.
            if (data.ContainsKey("CategoryId"))
            {
                CategoryId = data["CategoryId"];
            }
            if (data.ContainsKey("Value"))
            {
                Value = data["Value"];
            }
        }

        #endregion

        /// <summary>
        /// The shared NONE and ANY instances are told apart by the literal CategoryId, with display
        /// text from Resources; their Id stays unset.
        /// </summary>
        public static readonly AttributeViewModel NONE = new AttributeViewModel
        {
            CategoryId = "NONE",
            Value = Resources.SpecialAttributeNone
        };

        public static readonly AttributeViewModel ANY = new AttributeViewModel
        {
            CategoryId = "ANY",
            Value = Resources.SpecialAttributeAny
        };
    }
}
