/*
 * Wraps a getter delegate and a setter delegate behind an indexer: reading this[i] calls the
 * getter with i, and assigning calls the setter with i and the assigned value.
 */
using System;

namespace MobileNfcReader.Gui.ViewModels
{
    public class IndexedProperty<IndexT, ValueT>
    {
        private Action<IndexT, ValueT> setAction;
        private Func<IndexT, ValueT> getFunc;

        public IndexedProperty(Func<IndexT, ValueT> getFunc, Action<IndexT, ValueT> setAction)
        {
            this.getFunc = getFunc;
            this.setAction = setAction;
        }

        public ValueT this[IndexT i]
        {
            get
            {
                return getFunc(i);
            }
            set
            {
                setAction(i, value);
            }
        }
    }
}
