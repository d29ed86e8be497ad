/*
 * Wraps a getter delegate behind a read-only indexer: reading this[i] calls the getter with i.
 */
using System;

namespace MobileNfcReader.Gui.ViewModels
{
    public class ReadOnlyIndexedProperty<IndexT, ValueT>
    {
        private Func<IndexT, ValueT> getFunc;

        public ReadOnlyIndexedProperty(Func<IndexT, ValueT> getFunc)
        {
            this.getFunc = getFunc;
        }

        public ValueT this[IndexT i]
        {
            get
            {
                return getFunc(i);
            }
        }
    }
}
