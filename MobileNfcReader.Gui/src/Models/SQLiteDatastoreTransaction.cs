/*
 * Wraps a System.Data.SQLite transaction for the DatastoreTransaction base. Commit and Rollback
 * pass straight through while a transaction is held. They do nothing if the wrapper was built with
 * null or after Dispose(true), which disposes the transaction and clears the field so that
 * repeated disposal is harmless.
 */
using System.Data.SQLite;

namespace MobileNfcReader.Gui.Models
{
    /// <summary>
    /// Datastore transaction for SQLite.
    /// </summary>
    class SQLiteDatastoreTransaction : DatastoreTransaction
    {
        private SQLiteTransaction transaction;

        public SQLiteDatastoreTransaction(SQLiteTransaction transaction)
        {
            this.transaction = transaction;
        }

        public override void Commit()
        {
            if (transaction != null)
            {
                transaction.Commit();
            }
        }

        public override void Rollback()
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
        }
    }
}
