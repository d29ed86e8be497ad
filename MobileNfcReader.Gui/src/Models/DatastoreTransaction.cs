/*
 * Base for transactions used in a using block. Commit and Rollback do nothing here, and the first
 * Dispose calls Rollback whether or not Commit ran; later Dispose calls do nothing.
 */
using System;

namespace MobileNfcReader.Gui.Models
{
    abstract class DatastoreTransaction : IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;

        public virtual void Commit()
        {

        }

        public virtual void Rollback()
        {

        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Rollback();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
