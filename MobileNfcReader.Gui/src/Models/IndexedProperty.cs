/*
 * Exposes a pair of get and set delegates as an indexer, so a class can offer property-like access
 * that takes an index.
 */
using System;
namespace MobileNfcReader.Gui.Models
{
    /// <summary>Access a property by one or multiple indices.</summary>
    public class IndexedProperty<IndexT,ValueT>
    {
        private Action<IndexT,ValueT> setAction;
        private Func<IndexT, ValueT> getFunc;
        /// <summary>Creates an indexed property.</summary>
        /// <param name="getFunc">A function called upon index resolution.</param>
        /// <param name="setAction">A function called upon value assignment.</param>
        public IndexedProperty(Func<IndexT, ValueT> getFunc, Action<IndexT, ValueT> setAction)
        {
            // Both delegates are stored as given and used on every access.
            this.getFunc = getFunc;
            this.setAction = setAction;
        }
        /// <summary>Obtains or assigns a value on the property.</summary>
        /// <param name="i">An index.</param>
        public ValueT this[IndexT i]
        {
            get
            {
                // Each read calls the getter again; nothing is cached, and the index is passed
                // through unchanged.
                return getFunc(i);
            }
            set
            {
                setAction(i, value);
            }
        }
    }
}
