/*
 * Copies and compares datastore objects through the string dictionaries from GetData and SetData.
 * CopyTo can carry the Id across. CompareTo lists keys whose values differ or that exist on only
 * one side, and its PermissionViewModel overload also checks the three selected attributes.
 */
using MobileNfcReader.Gui.ViewModels;
using System.Collections.Generic;

namespace MobileNfcReader.Gui.Models
{

    internal static class DatastoreObjectExtensions
    {

        /// <summary>
        /// With includeId false, the destination keeps its own Id and only its data is replaced.
        /// </summary>
        public static void CopyTo(this IDatastoreObject source, IDatastoreObject destination, bool includeId)
        {
            if (includeId)
            {
                destination.Id = source.Id;
            }

            destination.SetData(source.GetData());
        }


        public static void CopyTo(this IDatastoreObject source, IDatastoreObject destination)
        {
            CopyTo(source, destination, true);
        }


        /// <summary>
        /// A key present on both sides with equal values is not a difference. Changed and
        /// source-only keys come first, then destination-only keys, and each key appears at most
        /// once.
        /// </summary>
        public static IReadOnlyList<string> CompareTo(this IDatastoreObject source, IDatastoreObject destination)
        {
            List<string> differences = new List<string>();
            IReadOnlyDictionary<string, string> sourceData = source.GetData();
            IReadOnlyDictionary<string, string> destinationData = destination.GetData();

            foreach (var entry in sourceData)
            {
                if (destinationData.ContainsKey(entry.Key))
                {
                    if (destinationData[entry.Key] != entry.Value)
                    {
                        differences.Add(entry.Key);
                    }
                }
                else
                {
                    differences.Add(entry.Key);
                }
            }

            foreach (var entry in destinationData)
            {
                if (!sourceData.ContainsKey(entry.Key))
                {
                    differences.Add(entry.Key);
                }
            }

            return differences;
        }

        public static IReadOnlyList<string> CompareTo(this PermissionViewModel source, PermissionViewModel destination)
        {
            // The casts select the IDatastoreObject overload, so this call does not recurse into
            // itself.
            List<string> differences = new List<string>(CompareTo(source as IDatastoreObject, destination as IDatastoreObject));

            for (int i = 0; i < 3; ++i)
            {
                string id = i.ToString();
                // Attributes are compared by identity, so two distinct objects with equal content
                // still count as different. Each difference is named like
                // SelectedAttributeByCategoryId[1].
                if (!ReferenceEquals(source.SelectedAttributeByCategoryId[id], destination.SelectedAttributeByCategoryId[id]))
                {
                    differences.Add($"SelectedAttributeByCategoryId[{id}]");
                }
            }

            return differences;
        }
    }
}
