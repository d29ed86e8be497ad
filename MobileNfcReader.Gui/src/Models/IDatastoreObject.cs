/*
 * Contract for stored records: an Id, a table name, and string key-value data.
 */
using System.Collections.Generic;

namespace MobileNfcReader.Gui.Models
{
    internal interface IDatastoreObject
    {
        string Id { get; set; }
        string Table { get; }
        

        IReadOnlyDictionary<string, string> GetData();


        void SetData(IReadOnlyDictionary<string, string> data);
    }
}
