using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MobileNfcReader.Gui.Models
{
    interface IDatastore : IDisposable
    {
        /// <summary>
        /// Datastore already existed during open.
        /// </summary>
        bool DidAlreadyExist { get; }


        Task<T> CreateAsync<T>()
            where T : class, IDatastoreObject, new();

        Task<T> CreateAsync<T>(IReadOnlyDictionary<string, string> data)
            where T : class, IDatastoreObject, new();

        Task CreateAsync(IDatastoreObject container, IDatastoreObject element, DateTime timestamp, string foreignKeyName);

        Task DeleteAsync(IDatastoreObject datastoreObject);

        Task<bool> DeleteAsync<T>(IEnumerable<T> datastoreObjects)
            where T : class, IDatastoreObject, new();

        Task DeleteLinkedAsync<T>(IDatastoreObject linkedElement, string linkKey)
            where T : class, IDatastoreObject, new();


        /// <summary>
        /// Gets an element from the data storage.
        /// </summary>
        /// <typeparam name="T">Type of the stored element</typeparam>
        /// <param name="id">Identifier of the element, which should be retrieved from the storage</param>
        /// <returns>Element with the requested id or default(T) if there was no match</returns>
        Task<T> GetAsync<T>(string id)
            where T : class, IDatastoreObject, new();


        Task<T> GetAndReloadAsync<T>(string id)
            where T : class, IDatastoreObject, new();


        /// <summary>
        /// Gets all elements from the data storage.
        /// </summary>
        /// <typeparam name="T">Type of the stored element</typeparam>
        /// <returns>Array of all stored elements</returns>
        Task<T[]> GetAsync<T>()
            where T : class, IDatastoreObject, new();

        Task<T[]> GetAndReloadAsync<T>()
            where T : class, IDatastoreObject, new();

        /// <summary>
        /// Retrieves all elements which are linked with <paramref name="container"/> from the datastore.
        /// </summary>
        /// <param name="container">Element whose linked elements should be retrieved</param>
        /// <returns>Array of linked elements</returns>
        Task<T[]> GetLinkedAsync<T>(IDatastoreObject container)
            where T : class, IDatastoreObject, new();

        Task<T[]> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, string orderBy, string limit)
           where T : class, IDatastoreObject, new();

        Task<T[]> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, IDictionary<string, string> valuesToMatch)
            where T : class, IDatastoreObject, new();

        Task<IList<IDictionary<string, string>>> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, IEnumerable<string> columns)
            where T : class, IDatastoreObject, new();

        /// <summary>
        /// Imports an existing <see cref="IDatastoreObject"/> from another datastore.
        /// If there are some model depending methods which should be executed during import,
        /// they will be done in here.
        /// </summary>
        /// <typeparam name="T">Type of the datastore object which should be imported</typeparam>
        /// <param name="datastoreObject">Object which should be imported</param>
        /// <returns>True if import was successful, otherwise false</returns>
        Task<bool> ImportAsync<T>(T datastoreObject)
            where T : class, IDatastoreObject, new();


        Task LinkAsync(IDatastoreObject container, IDatastoreObject element);


        Task LinkAsync(IDatastoreObject container, IEnumerable<IDatastoreObject> elements);


        Task SaveAsync(IDatastoreObject datastoreObject);

        Task SaveAsync<T>(IEnumerable<T> datastoreObjects)
            where T : class, IDatastoreObject, new();

        void Save(IDatastoreObject datastoreObject);

        Task SaveAsync(IDatastoreObject datastoreObject, string[] dataFields);


        Task UnlinkAsync(IDatastoreObject container, IDatastoreObject element);

        Task UnlinkAsync(IDatastoreObject container, IEnumerable<IDatastoreObject> elements);

        void Unlink(IDatastoreObject container, IDatastoreObject element);

        void Unlink(IDatastoreObject container, IEnumerable<IDatastoreObject> elements);

        Task CreateCyclicBackupAsync();

        

        Task<string> CreateAsync(string table, IReadOnlyDictionary<string, string> data);

        Task CreateAsync(IDatastoreObject datastoreObject);


        string NextLockUid();

        Task ExecuteCustomCommandAsync(string sqlCommand);

        Task ExecuteCustomCommandAsync<T>(string sqlCommand, IEnumerable<T> parameters);


        /// <summary>
        /// Starts a new database transaction and returns an object used to interact with it.
        /// </summary>
        /// <returns>Transaction objects</returns>
        DatastoreTransaction StartTransaction();


        /// <summary>
        /// Ensures the backend of the datastore to write the cached data without delay to the
        /// physical database file.
        /// </summary>
        void FlushCache();
    }
}
