/*
 * Stores objects that implement IDatastoreObject in one SQLite file, with one table per object
 * type and each row handled as a dictionary of column names to string values. The constructor
 * opens the file. If the file is new, it is built from DB-Create.sql. If it already exists, it is
 * backed up and its stored schema version is moved forward one step at a time inside a single
 * transaction. When opening fails, the file is deleted and opening is tried again. Most work is
 * queued on a ConcurrentExclusiveSchedulerPair: single-row and whole-table reads run on the
 * concurrent side, while writes, linked reads and backups run on the exclusive side. A few
 * synchronous members run directly on the caller's thread. Loaded and created objects go through a
 * shared Cache keyed by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace MobileNfcReader.Gui.Models
{
    /// <summary>
    /// Keeps one connection open for its whole lifetime, and every query in the class runs on that
    /// connection. Dispose completes the scheduler pair, so it stops taking new tasks, and then
    /// releases the connection.
    /// </summary>
    internal sealed class SQLiteDatastore : IDatastore, IDisposable
    {
        /// <summary>
        /// Outcomes of HandleDbUpdate. Any value other than Success makes the constructor roll back
        /// the update transaction and throw an UpdateDbException that carries the value.
        /// </summary>
        public enum UpdateDbResult
        {
            Success,
            DbIsTooOld,
            DbIsTooNew,
            MissingUpdateInformation,
            UpdateFailed
        }

        /// <summary>
        /// The constructor's retry loop rethrows this at once, without retrying and without
        /// deleting the file. A database that is too old, too new or failed to update therefore
        /// stays on disk unchanged.
        /// </summary>
        internal class UpdateDbException : Exception
        {
            public UpdateDbResult UpdateResult { get; private set; }
            public UpdateDbException (UpdateDbResult updateResult)
            {
                UpdateResult = updateResult;
            }
        }

        internal class WrongDbTypeException : Exception
        {
            public WrongDbTypeException()
            {
            }
        }

        /// <summary>
        /// A stored version below this one is reported as DbIsTooOld. No update steps are tried for
        /// it.
        /// </summary>
        private readonly Version LowestSupportedDbVersion = new Version(1, 1);
        /// <summary>
        /// HandleDbUpdate stops with Success once the stored version equals this one. Version
        /// compares components as numbers, so 1.11 is greater than 1.9 and 1.10.
        /// </summary>
        private readonly Version CurrentDbVersion = new Version(1, 11);

        /// <summary>
        /// Keyed by the version that a step starts from. Each step must raise the stored Version
        /// setting, or HandleDbUpdate ends with UpdateFailed.
        /// </summary>
        private readonly Dictionary<Version, SQLiteUpdateInformation> UpdateInformations;

        /// <summary>
        /// Taken only by Get&lt;T&gt;(string). It makes the cache lookup and the row load for one
        /// id a single unit.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Maps object types to table names. It is filled by Register, or lazily by
        /// GetTableName&lt;T&gt; from a new instance's Table property.
        /// </summary>
        private readonly Dictionary<Type, string> TableNames = new Dictionary<Type, string>();
        private readonly Cache Cache = new Cache();
        /// <summary>
        /// Cyclic backups keep numbers within this many of the newest one. See
        /// CalculateBackupNumberAndDeleteTooOldBackups for a worked example.
        /// </summary>
        private readonly uint MaxBackupCount = 20;
        private const string PrimaryKeyName = "Id";

        /// <summary>
        /// Tasks on the exclusive scheduler run alone. Tasks on the concurrent scheduler may
        /// overlap each other, but never overlap an exclusive task.
        /// </summary>
        private readonly ConcurrentExclusiveSchedulerPair Schedulers;
        private SQLiteConnection Connection;
        private string DatabasePath;
        /// <summary>
        /// Set again on every pass of the open loop. After a retry has deleted the file, it reads
        /// false, because the last pass found no file.
        /// </summary>
        private bool BackingFieldDidAlreadyExist;

        /// <summary>
        /// maximumRetries is the number of extra attempts. With 2, attempts run at retryCount 0, 1
        /// and 2, so there are three tries with one-second pauses between them. With 0, the first
        /// failure is rethrown.
        /// </summary>
        public SQLiteDatastore(string path, int maximumRetries)
        {
            UpdateInformations = new Dictionary<Version, SQLiteUpdateInformation>();
            // v1.1 has only a code step. v1.2 and v1.5 through v1.10 have only scripts. v1.3 and
            // v1.4 have both. The script names are relative paths, so File.ReadAllText resolves
            // them against the process working directory.
            UpdateInformations[new Version(1, 1)] = new SQLiteUpdateInformation(() => UpdateV1_1());
            UpdateInformations[new Version(1, 2)] = new SQLiteUpdateInformation("DB-UpdateFromV1.2.sql");
            UpdateInformations[new Version(1, 3)] = new SQLiteUpdateInformation(() => UpdateV1_3(), "DB-UpdateFromV1.3.sql", false);
            UpdateInformations[new Version(1, 4)] = new SQLiteUpdateInformation(() => UpdateV1_4(), "DB-UpdateFromV1.4.sql", false);
            UpdateInformations[new Version(1, 5)] = new SQLiteUpdateInformation("DB-UpdateFromV1.5.sql");
            UpdateInformations[new Version(1, 6)] = new SQLiteUpdateInformation("DB-UpdateFromV1.6.sql");
            UpdateInformations[new Version(1, 7)] = new SQLiteUpdateInformation("DB-UpdateFromV1.7.sql");
            UpdateInformations[new Version(1, 8)] = new SQLiteUpdateInformation("DB-UpdateFromV1.8.sql");
            UpdateInformations[new Version(1, 9)] = new SQLiteUpdateInformation("DB-UpdateFromV1.9.sql");
            UpdateInformations[new Version(1, 10)] = new SQLiteUpdateInformation("DB-UpdateFromV1.10.sql");

            DatabasePath = path;
            try
            {
                Schedulers = new ConcurrentExclusiveSchedulerPair();

                // The path is placed into the connection string without quoting.
                string connectionString = "URI=file:" + path + ";";
                int retryCount = 0;
                while (true)
                {
                    // Recreates the parent folder on every pass. This does nothing if the folder
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    bool didExist = File.Exists(path);
                    BackingFieldDidAlreadyExist = didExist;
                    try
                    {
                        Connection = new SQLiteConnection(connectionString);
                        Connection.Open();

                        using (var command = new SQLiteCommand("PRAGMA foreign_keys = True;", Connection))
                        {
                            command.ExecuteNonQuery();
                        }

                        // A new file gets the full schema from DB-Create.sql. It is neither backed
                        // up nor version-checked.
                        if (!didExist)
                        {
                            Initialize();
                        }
                        else
                        {
                            // Runs before any update, so the file is saved as
                            // Backups/<name>_DBv<version><ext> while it still has its old version.
                            // For example, data/store.db at version 1.9 becomes
                            // data/Backups/store_DBv1.9.db.
                            CreateBackupOfCurrentDbVersion();

                            // Every update step runs on the same connection inside this
                            // transaction. A failure at any step rolls back all earlier steps, and
                            // the file keeps the version it had before.
                            using (var transaction = Connection.BeginTransaction())
                            {
                                // Commit happens only on Success. Any other result rolls back and
                                // throws, and the catch below rethrows that without retrying.
                                var updateDbResult = HandleDbUpdate();
                                if (updateDbResult == UpdateDbResult.Success)
                                {
                                    transaction.Commit();
                                }
                                else
                                {
                                    transaction.Rollback();
                                    throw new UpdateDbException(updateDbResult);
                                }
                            }

                            // These probes throw if the Lock, Permission or Lock_Permission table
                            // is missing. That sends control to the catch, which on a non-final
                            // attempt deletes the file so that the next pass recreates it from
                            // DB-Create.sql.
                            using (var command = new SQLiteCommand("SELECT * FROM Lock LIMIT 1;", Connection))
                            {
                                command.ExecuteNonQuery();
                            }

                            using (var command = new SQLiteCommand("SELECT * FROM Permission LIMIT 1;", Connection))
                            {
                                command.ExecuteNonQuery();
                            }

                            using (var command = new SQLiteCommand("SELECT * FROM Lock_Permission LIMIT 1;", Connection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }

                        break;
                    }

                    catch (Exception e)
                    {
                        // Releases the connection before the file may be deleted below.
                        if (Connection != null)
                        {
                            Connection.Dispose();
                        }

                        if (e is UpdateDbException)
                        {
                            throw;
                        }

                        // On the last allowed attempt the error propagates, and the file is not
                        // deleted.
                        if (retryCount == maximumRetries)
                        {
                            throw;
                        }
                    }

                    // Only a file that existed on this pass is deleted, so the next pass takes the
                    // new-file branch. Backups made earlier stay in the Backups folder.
                    try
                    {
                        if (didExist)
                        {
                            File.Delete(path);
                        }
                    }

                    catch (Exception)
                    {
                        if (retryCount == maximumRetries)
                        {
                            throw;
                        }
                    }

                    // Waits one second between attempts. For example, maximumRetries 3 gives up to
                    // four attempts and about three seconds of waiting.
                    Thread.Sleep(TimeSpan.FromSeconds(1.0d));
                    retryCount++;
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Rereads the version after each step, so the chain is driven by what each step writes.
        /// For example, a stored "1.9" runs the 1.9 script, which must store "1.10"; the next pass
        /// runs the 1.10 script, which must store "1.11"; the pass after that sees CurrentDbVersion
        /// and returns Success.
        /// </summary>
        private UpdateDbResult HandleDbUpdate()
        {
            Version currentVersion;
            Version lastVersion = null;
            bool isFirstUpdate = true;
            while (true)
            {
                string versionString = GetVersionStringFromDB();

                // A null here covers a missing Version row, a missing Settings table and a read
                // error. All three are treated as too old.
                if (versionString == null)
                {
                    return UpdateDbResult.DbIsTooOld;
                }

                if (!Version.TryParse(versionString, out currentVersion))
                {
                    return UpdateDbResult.DbIsTooOld;
                }

                // A step that did not raise the stored version is caught here. Without this check,
                // the same step would run again forever.
                if (!isFirstUpdate && currentVersion <= lastVersion)
                {
                    return UpdateDbResult.UpdateFailed;
                }

                // Equality is checked before the range checks, so a database that is already
                // current returns at once.
                if (currentVersion == CurrentDbVersion)
                {
                    return UpdateDbResult.Success;
                }

                if (currentVersion < LowestSupportedDbVersion)
                {
                    return UpdateDbResult.DbIsTooOld;
                }

                if (currentVersion > CurrentDbVersion)
                {
                    return UpdateDbResult.DbIsTooNew;
                }

                // Catches versions inside the supported range that have no entry. For example,
                // "1.2.1" parses to 1.2.1, which is not equal to the 1.2 key, so the result is
                // MissingUpdateInformation.
                if (!UpdateInformations.ContainsKey(currentVersion))
                {
                    return UpdateDbResult.MissingUpdateInformation;
                }

                // Recorded before the step runs, so the next pass can compare the newly stored
                // version against it.
                lastVersion = currentVersion;
                if (!PerformDbUpdate(UpdateInformations[currentVersion]))
                {
                    return UpdateDbResult.UpdateFailed;
                }

                isFirstUpdate = false;
            }
        }

        /// <summary>
        /// Sends the whole script file as one command, which lets it hold several statements. Any
        /// exception, whether from a missing file or from SQL, becomes false, and HandleDbUpdate
        /// then reports UpdateFailed.
        /// </summary>
        private bool ExecuteUpdateScript(string scriptName)
        {
            try
            {
                string updateScript = File.ReadAllText(scriptName);
                using (SQLiteCommand command = new SQLiteCommand(updateScript, Connection))
                {
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is nothing to run. Otherwise it runs the code step before or
        /// after the script depending on ExecuteActionFirst, and stops at the first step that
        /// reports false.
        /// </summary>
        private bool PerformDbUpdate(SQLiteUpdateInformation updateInfo)
        {
            if (updateInfo == null || (updateInfo.UpdateFunction == null && updateInfo.UpdateScriptName == null))
            {
                return false;
            }

            if (updateInfo.ExecuteActionFirst && updateInfo.UpdateFunction != null)
            {
                if (!updateInfo.UpdateFunction())
                {
                    return false;
                }
            }

            if (updateInfo.UpdateScriptName != null)
            {
                if (!ExecuteUpdateScript(updateInfo.UpdateScriptName))
                {
                    return false;
                }
            }

            if (!updateInfo.ExecuteActionFirst && updateInfo.UpdateFunction != null)
            {
                if (!updateInfo.UpdateFunction())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the Value column of the Settings row whose Key is 'Version'. Any query error
        /// returns null instead of throwing, so a file without a Settings table still reaches the
        /// version checks.
        /// </summary>
        private string GetVersionStringFromDB()
        {
            string command = string.Format("SELECT {0} FROM {1} WHERE {2} = {3};", EscapeName("Value"), EscapeName("Settings"), EscapeName("Key"), EscapeValue("Version"));
            string versionString = null;
            try
            {
                using (SQLiteCommand queryCommand = new SQLiteCommand(command, Connection))
                {
                    using (SQLiteDataReader reader = queryCommand.ExecuteReader())
                    {
                        if (!reader.Read()) // no value for key found
                        {
                            return null;
                        }

                        versionString = reader.GetValues()["Value"];
                    }
                }
            }
            catch
            {
                return null;
            }

            return versionString;
        }

        #region Updates from old versions

        /// <summary>
        /// Rewrites every Lock_Log.RecordIndex from hexadecimal text to decimal text, then stores
        /// version '1.2'. For example, "1A" parses as ushort 26 and is written as "26". A value
        /// above FFFF throws OverflowException, which is caught and turned into false.
        /// </summary>
        private bool UpdateV1_1()
        {
            try
            {
                // Convert Lock_Log.RecordIndex to base 10
                string query = "Select [Id],[RecordIndex] from [Lock_Log];";
                // Keys are row Ids and values are the stored RecordIndex texts. Rows with a null
                // in either column are skipped.
                Dictionary<string, string> recordIndexToId = new Dictionary<string, string>();
                using (SQLiteCommand command = new SQLiteCommand(query, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var values = reader.GetValues();
                            string id = values[PrimaryKeyName];
                            string recordIndex = values["RecordIndex"];

                            if (id != null && recordIndex != null)
                                recordIndexToId.Add(id, recordIndex);
                        }
                    }
                }
                // Select is lazy, so the hex parsing happens inside the foreach below. Any parse
                // error therefore falls into this method's catch.
                var recordIndexDecExactKvps = recordIndexToId.Select(kvp => new KeyValuePair<string, string>(kvp.Key, ushort.Parse(kvp.Value, NumberStyles.HexNumber).ToString()));

                StringBuilder finalUpdateString = new StringBuilder();
                StringBuilder wrappedIdBuilder = new StringBuilder();
                // Builds one statement for all rows. For example, Ids 5 and 7 with indexes "1A"
                // and "2" give UPDATE [Lock_Log] SET [RecordIndex] = CASE Id WHEN '5' THEN '26'
                // WHEN '7' THEN '2' END WHERE [Id] IN (5,7);.
                finalUpdateString.Append("UPDATE [Lock_Log] SET [RecordIndex] = CASE Id\n");
                bool firstTime = true;
                foreach (KeyValuePair<string,string> kvp in recordIndexDecExactKvps)
                {
                    finalUpdateString.Append("WHEN " + EscapeValue(kvp.Key) + " THEN " + EscapeValue(kvp.Value) + "\n");
                    if (!firstTime)
                        wrappedIdBuilder.Append(',');
                    wrappedIdBuilder.Append(kvp.Key);
                    firstTime = false;
                }
                finalUpdateString.Append("END\nWHERE [Id] IN (" + wrappedIdBuilder.ToString() + ");");

                // Without log records the statement would be "CASE Id END", which is no valid SQL.
                if (!firstTime)
                {
                    using (SQLiteCommand commandConvertLockLog = new SQLiteCommand(finalUpdateString.ToString(), Connection))
                    {
                        commandConvertLockLog.ExecuteNonQuery();
                    }
                }

                // Update the database version
                string updateVersionString = "UPDATE [Settings] SET [Value] = '1.2' WHERE  [Key] = 'Version';";
                using (SQLiteCommand command = new SQLiteCommand(updateVersionString, Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves bit 6 (0x40) of each Lock.StatusField into the IsOpenOnLowBatteryEnabled column
        /// and clears that bit. For example, StatusField 69 (0x45) gives the flag "True" and
        /// StatusField 5.
        /// </summary>
        private bool UpdateV1_3()
        {
            try
            {
                // Migrate Lock data
                string selectQuery = "SELECT [Id], [StatusField] FROM [Lock];";
                // All rows are read into memory first, so the reader is closed before the per-row
                // UPDATE commands run on the same connection.
                List<NameValueCollection> lockvalues = new List<NameValueCollection>();
                using (SQLiteCommand command = new SQLiteCommand(selectQuery, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var values = reader.GetValues();

                            byte statusField = byte.Parse(values["StatusField"]);
                            bool isOpenOnLowBatteryEnabled = (statusField & 0b01000000) != 0;
                            values["IsOpenOnLowBatteryEnabled"] = isOpenOnLowBatteryEnabled.ToString();

                            statusField &= 0b10111111;
                            values["StatusField"] = statusField.ToString();

                            lockvalues.Add(values);
                        }
                    }
                }

                selectQuery = "UPDATE [Lock] SET [StatusField] = '{0}', [IsOpenOnLowBatteryEnabled] = '{1}' WHERE [Id] = '{2}';";
                foreach (var values in lockvalues)
                {
                    using (SQLiteCommand command = new SQLiteCommand(string.Format(selectQuery, values["StatusField"], values["IsOpenOnLowBatteryEnabled"], values[PrimaryKeyName]), Connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the low-battery flag to LowBatteryFunction (3 when true, 0 when false). It also
        /// puts the emergency-opening flag into bit 6 of StatusField and sets both old flag columns
        /// to NULL. For example, StatusField 5 with emergency opening true becomes 5 | 64 = 69. A
        /// flag that bool.Parse cannot read makes the method return false.
        /// </summary>
        private bool UpdateV1_4()
        {
            try
            {
                // Migrate Lock data
                string selectQuery = "SELECT [Id], [IsOpenOnLowBatteryEnabled], [IsEmergencyOpeningEnabled], [StatusField] FROM [Lock];";
                List<NameValueCollection> lockvalues = new List<NameValueCollection>();
                using (SQLiteCommand command = new SQLiteCommand(selectQuery, Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var values = reader.GetValues();

                            // Uses the invariant culture so the stored numbers are plain digits
                            // whatever the thread culture is.
                            byte lowBatteryFunction = (byte)(bool.Parse(values["IsOpenOnLowBatteryEnabled"]) ? 3 : 0);
                            values["LowBatteryFunction"] = lowBatteryFunction.ToString(CultureInfo.InvariantCulture);

                            bool isEmergencyOpeningEnabled = bool.Parse(values["IsEmergencyOpeningEnabled"]);
                            byte statusField = byte.Parse(values["StatusField"], CultureInfo.InvariantCulture);
                            if (isEmergencyOpeningEnabled)
                                statusField |= 0b01000000;
                            else
                                statusField &= 0b10111111;
                            values["StatusField"] = statusField.ToString(CultureInfo.InvariantCulture);

                            lockvalues.Add(values);
                        }
                    }
                }

                // Only the StatusField value goes in without quotes. The Id and LowBatteryFunction
                // values are quoted as text.
                selectQuery = "UPDATE [Lock] SET [IsOpenOnLowBatteryEnabled] = NULL, [LowBatteryFunction] = '{0}', [IsEmergencyOpeningEnabled] = NULL, [StatusField] = {1}  WHERE [Id] = '{2}';";
                foreach (var values in lockvalues)
                {
                    using (SQLiteCommand command = new SQLiteCommand(string.Format(selectQuery, values["LowBatteryFunction"], values["StatusField"], values[PrimaryKeyName]), Connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion Updates from old versions


        /// <summary>
        /// Builds a quoted SQL text literal by doubling each single quote. For example, it's
        /// becomes 'it''s'. Null becomes the keyword NULL, not a string.
        /// </summary>
        private static string EscapeValue(string value)
        {
            if (value == null)
            {
                return "NULL";
            }

            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Wraps an identifier in brackets and doubles any closing bracket. For example, a]b
        /// becomes [a]]b].
        /// </summary>
        private static string EscapeName(string value)
        {
            if (value == null)
            {
                return "[]";
            }

            return "[" + value.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Copies a reader row into a dictionary keyed by column name. Each key's value comes from
        /// the NameValueCollection indexer.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ToReadOnlyDictionary(NameValueCollection data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return data.AllKeys.ToDictionary(key => key, key => data[key]);
        }

        /// <summary>
        /// Runs on the caller's thread, outside the schedulers. A cached object is returned without
        /// touching the table. Otherwise the row is loaded, and the Id is taken from the row, not
        /// from the argument. A missing row returns null and nothing is cached.
        /// </summary>
        public T Get<T>(string id) where T : class, IDatastoreObject, new()
        {
            lock (Lock)
            {
                T datastoreObject;
                if (Cache.TryGet(id, out datastoreObject))
                {
                    return datastoreObject;
                }

                datastoreObject = new T();
                var objectData = GetData(GetTableName<T>(), id);
                if (objectData == null)
                    return null;
                datastoreObject.Id = objectData[PrimaryKeyName];
                datastoreObject.SetData(objectData);
                Cache.Set(id, datastoreObject);

                return datastoreObject;
            }
        }

        /// <summary>
        /// Lazy: each enumeration calls Get again for every id. Ids with no row give null entries.
        /// </summary>
        public IEnumerable<T> Get<T>(IEnumerable<string> ids) where T : class, IDatastoreObject, new()
        {
            return ids.Select(Get<T>);
        }

        private IReadOnlyDictionary<string, string> GetData(string tableName, string id)
        {
            string query = "SELECT * FROM " + EscapeName(tableName) + " WHERE " + EscapeName(PrimaryKeyName) + " = @id;";
            using (var command = new SQLiteCommand(Connection))
            {
                command.CommandText = query;
                command.Parameters.AddWithValue("@id", id);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;

                    return ToReadOnlyDictionary(reader.GetValues());
                }
            }
        }

        /// <summary>
        /// Reads the highest Uid in Lock as hexadecimal, adds one, and formats the result as
        /// uppercase hex padded to 10 digits. For example, "00000000FF" becomes 255, then 256, then
        /// "0000000100". Returns null when Lock has no rows. The highest value comes from the
        /// column's sort order, which matches numeric order for equal-length uppercase hex strings.
        /// </summary>
        public string NextLockUid() {
          string query = $"SELECT `Uid` FROM `Lock` ORDER BY `Uid` DESC LIMIT 1;";
          using (var command = new SQLiteCommand(Connection))
          {
              command.CommandText = query;
              using (var reader = command.ExecuteReader())
              {
                if (!reader.Read())
                  return null;
                
                long uidHex = long.Parse(reader.GetString(0), NumberStyles.HexNumber);
                return Convert.ToString(uidHex + 1, 16).ToUpper().PadLeft(10, '0').Substring(0, 10);
              }
          }
        }


        /// <summary>
        /// Runs on the caller's thread and deletes every instance with one DELETE ... IN statement.
        /// Each instance's cache entry is set to null before the statement runs. Returns true when
        /// at least one row was removed. An empty sequence gives IN (), which removes nothing and
        /// returns false.
        /// </summary>
        public bool Delete<T>(IEnumerable<T> instances) where T : class, IDatastoreObject, new()
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("DELETE FROM " + EscapeName(GetTableName<T>()) + " WHERE " + EscapeName(PrimaryKeyName) + " IN (");
            bool isFirst = true;
            foreach (T instance in instances)
            {
                if (isFirst)
                    isFirst = false;
                else
                    queryBuilder.Append(",");
                queryBuilder.Append(EscapeValue(instance.Id));
                Cache.Set<T>(instance.Id, default(T));
            }
            queryBuilder.Append(");");
            string query = queryBuilder.ToString();

            bool success;
            using (var command = new SQLiteCommand(Connection))
            {
                command.CommandText = query;
                success = command.ExecuteNonQuery() != 0;
            }

            return success;
        }

        /// <summary>
        /// Deletes by any column, not only the primary key. Returns true when at least one row
        /// matched.
        /// </summary>
        private bool DeleteData(string tableName, string id, string idKey)
        {
            string query = "DELETE FROM " + EscapeName(tableName) + " WHERE " + EscapeName(idKey) + " = @id;";
            using (var command = new SQLiteCommand(Connection))
            {
                command.CommandText = query;
                command.Parameters.AddWithValue("@id", id);
                return command.ExecuteNonQuery() != 0;
            }
        }

        /// <summary>
        /// Deletes every row of T's table whose linkKey column equals linkedElement.Id. The
        /// matching Ids are collected first so their cache entries can be set to null after the
        /// delete. T's table name is looked up only in TableNames, so a type that was never
        /// registered or resolved makes this return without deleting anything.
        /// </summary>
        public Task DeleteLinkedAsync<T>(IDatastoreObject linkedElement, string linkKey) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                var type = typeof(T);
                if (!TableNames.ContainsKey(type))
                {
                    return;
                }

                List<string> idsToFlush = new List<string>();
                using (var command = new SQLiteCommand("SELECT " + EscapeName(PrimaryKeyName) + " FROM " + EscapeName(TableNames[type]) + " WHERE " + EscapeName(linkKey) + " = " + EscapeValue(linkedElement.Id) + ";", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            idsToFlush.Add(reader.GetValue(0).ToString());
                        }
                    }
                }

                DeleteData(TableNames[type], linkedElement.Id, linkKey);

                foreach (string idToFlush in idsToFlush)
                    Cache.Set<T>(idToFlush, default(T));
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Returns the name the object itself reports, and ignores any registration for its type.
        /// </summary>
        private static string GetTableName(IDatastoreObject datastoreObject)
        {
            if (datastoreObject == null)
            {
                throw new ArgumentNullException(nameof(datastoreObject));
            }

            return datastoreObject.Table;
        }

        /// <summary>
        /// Resolves a type once and remembers the result. Later calls reuse either the stored name
        /// or the name set by Register, without creating another T.
        /// </summary>
        private string GetTableName<T>() where T : class, IDatastoreObject, new()
        {
            var type = typeof(T);

            if (TableNames.ContainsKey(type))
            {
                return TableNames[type];
            }

            return TableNames[type] = GetTableName(new T());
        }

        /// <summary>
        /// With overwrite false, an existing name for the type is kept and the call does nothing.
        /// </summary>
        public void Register<T>(string tableName, bool overwrite) where T : class, IDatastoreObject, new()
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException("Table name must not be null, empty or contain only whitespace characters.");
            }

            var type = typeof(T);
            if (!overwrite && TableNames.ContainsKey(type))
            {
                return;
            }

            TableNames[typeof(T)] = tableName;
        }

        /// <summary>
        /// Returns false and keeps the existing name when the type is already registered.
        /// </summary>
        public bool Register<T>(string tableName) where T : class, IDatastoreObject, new()
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException("Table name must not be null, empty or contain only whitespace characters.");
            }

            var type = typeof(T);
            if (TableNames.ContainsKey(type))
            {
                return false;
            }

            TableNames[type] = tableName;
            return true;
        }

        /// <summary>
        /// Afterwards GetTableName&lt;T&gt; falls back to a new T's Table property and stores that
        /// name.
        /// </summary>
        public void Unregister<T>()
        {
            TableNames.Remove(typeof(T));
        }

        /// <summary>
        /// Also called from the constructor's catch. Setting Connection to null makes a second call
        /// skip the connection. Completing the scheduler pair stops it from accepting new tasks.
        /// </summary>
        public void Dispose()
        {
            if (Schedulers != null)
            {
                Schedulers.Complete();
            }

            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        /// <summary>
        /// A version that cannot be read is named "x.x". A backup with the same version name is
        /// overwritten, because CreateBackup copies with overwrite set.
        /// </summary>
        private void CreateBackupOfCurrentDbVersion()
        {
            string dbVersionString = GetVersionStringFromDB();
            if (dbVersionString == null)
                dbVersionString = "x.x";

            string backupName = Path.GetFileNameWithoutExtension(DatabasePath) + "_DBv" + dbVersionString;
            string backupDirectory = Path.Combine(Path.GetDirectoryName(DatabasePath), "Backups");
            string suffix = Path.GetExtension(DatabasePath);
            CreateBackup(backupDirectory, backupName, suffix);
        }

        /// <summary>
        /// Runs on the exclusive scheduler because CreateBackup closes the shared connection, and
        /// no other queued task may use it while the file is copied. Each call writes the next
        /// numbered file, for example store_26.db after store_25.db.
        /// </summary>
        public Task CreateCyclicBackupAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                var name = Path.GetFileNameWithoutExtension(DatabasePath);
                var backupDirectory = Path.Combine(Path.GetDirectoryName(DatabasePath), "Backups");
                var suffix = Path.GetExtension(DatabasePath);

                var number = CalculateBackupNumberAndDeleteTooOldBackups(backupDirectory, name, suffix);

                CreateBackup(backupDirectory, name + "_" + number, suffix);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        private void CreateBackup(string directory, string name, string suffix)
        {
            Connection.Close();

            try
            {
                var destination = Path.Combine(directory, name + suffix);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.Copy(DatabasePath, destination, true);
            }

            catch
            {
                throw;
            }

            finally
            {
                Connection.Open();
                // Foreign keys are a setting of each connection, so the reopened one needs it again.
                using (var command = new SQLiteCommand("PRAGMA foreign_keys = True;", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Finds the numbered backups, deletes old ones, and returns the next number. For a file
        /// named store_7.db with name "store" and suffix ".db", the substring starts at 6 with
        /// length 1 and gives "7". store_DBv1.9.db also matches the pattern, but "DBv1.9" fails
        /// TryParse and is ignored. With no numbered files the result is 1.
        /// </summary>
        private ulong CalculateBackupNumberAndDeleteTooOldBackups(string backupDirectory, string name, string suffix)
        {
            if (!Directory.Exists(backupDirectory))
            {
                Directory.CreateDirectory(backupDirectory);
            }

            string pattern = name + "_*" + suffix;
            string[] foundFiles = Directory.GetFiles(backupDirectory, pattern, SearchOption.TopDirectoryOnly);

            var numbersAndFilenames = new Dictionary<ulong, string>();
            ulong biggestNumber = 0;
            for (int i = 0; i < foundFiles.Length; i++)
            {
                var filename = Path.GetFileName(foundFiles[i]);
                var numberString = filename.Substring(name.Length + 1, filename.Length - name.Length - suffix.Length - 1);

                ulong currentNumber = 0;
                if (ulong.TryParse(numberString, out currentNumber))
                {
                    numbersAndFilenames.Add(currentNumber, foundFiles[i]);
                    if (currentNumber > biggestNumber)
                    {
                        biggestNumber = currentNumber;
                    }
                }
            }

            // Starts pruning once the newest number reaches 19. For example, with 25 as the newest
            // number, files 1 through 6 are deleted and 7 through 25 are kept, so after
            // store_26.db is written there are 20 numbered backups.
            if (biggestNumber >= MaxBackupCount - 1)
            {
                foreach (var numberFilenameDictionaryItem in numbersAndFilenames)
                {
                    if (numberFilenameDictionaryItem.Key <= biggestNumber - (MaxBackupCount - 1))
                    {
                        try
                        {
                            File.Delete(numberFilenameDictionaryItem.Value);
                        }
                        catch (Exception e)
                        {
                            // A file that cannot be deleted is only reported on the console. The
                            // new number is still returned.
                            Console.WriteLine($"Could not delete '{numberFilenameDictionaryItem.Value}'. ErrorMessage: {e.Message}");
                        }
                    }
                }
            }

            return biggestNumber + 1;
        }

        /// <summary>
        /// Inserts the default column values of a new T. The new row id becomes the object's Id,
        /// and the object is cached under it.
        /// </summary>
        public async Task<T> CreateAsync<T>() where T : class, IDatastoreObject, new()
        {
            T datastoreObject = new T();
            datastoreObject.Id = await CreateAsync(GetTableName<T>(), datastoreObject.GetData());
            Cache.Set(datastoreObject.Id, datastoreObject);

            return datastoreObject;
        }

        /// <summary>
        /// The data goes through SetData and then GetData, so only the columns that GetData
        /// produces are inserted.
        /// </summary>
        public async Task<T> CreateAsync<T>(IReadOnlyDictionary<string, string> data) where T : class, IDatastoreObject, new()
        {
            T datastoreObject = new T();
            datastoreObject.SetData(data);
            datastoreObject.Id = await CreateAsync(GetTableName<T>(), datastoreObject.GetData());
            Cache.Set(datastoreObject.Id, datastoreObject);

            return datastoreObject;
        }

        public Task<string> CreateAsync(string table, IReadOnlyDictionary<string, string> data)
        {
            return Task.Factory.StartNew(() =>
            {
                var columns = data.Keys.ToArray();
                List<string> parameterDummies = new List<string>();
                List<SQLiteParameter> sqliteParameters = new List<SQLiteParameter>();
                int i = 0;
                foreach (var kvp in data)
                {
                    string dummy = "value" + i++;

                    parameterDummies.Add("@" + dummy);
                    sqliteParameters.Add(new SQLiteParameter(dummy, kvp.Value));
                }
                using (var command = new SQLiteCommand("INSERT INTO " + EscapeName(table) + " (" + string.Join(", ", columns.Select(EscapeName)) + ") VALUES (" + String.Join(", ", parameterDummies) + ");", Connection))
                {
                    command.Parameters.AddRange(sqliteParameters.ToArray());
                    command.ExecuteNonQuery();
                }

                return Connection.LastInsertRowId.ToString(CultureInfo.InvariantCulture);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Uses the object's own Table property instead of any registered name for its type.
        /// </summary>
        public async Task CreateAsync(IDatastoreObject datastoreObject)
        {
            datastoreObject.Id = await CreateAsync(datastoreObject.Table, datastoreObject.GetData());
            Cache.Set(datastoreObject.Id, datastoreObject);
        }

        /// <summary>
        /// Inserts the element with two extra columns: TimeStamp, and the foreign key that points
        /// to the container. The "u" format writes the time as yyyy-MM-dd HH:mm:ssZ without
        /// converting it to UTC, and SQLite's datetime() stores it in its own text form. The new
        /// row id is assigned to the element, and the element is cached.
        /// </summary>
        public Task CreateAsync(IDatastoreObject container, IDatastoreObject element, DateTime timestamp, string foreignKeyName)
        {
            return Task.Factory.StartNew(() =>
            {
                var data = element.GetData();
                var columns = data.Keys.ToArray();
                var values = columns.Select(key => data[key]).ToArray();

                string command = "INSERT INTO " + EscapeName(GetTableName(element)) + " (" + String.Join(", ", columns.Select(EscapeName)) + ", " + EscapeName("TimeStamp") + ", " + EscapeName(foreignKeyName) + ") VALUES (" + String.Join(", ", values.Select(EscapeValue)) + ", datetime(" + EscapeValue(timestamp.ToString("u")) + "), " + EscapeValue(container.Id) + ");";
                using (var queryCommand = new SQLiteCommand(command, Connection))
                {
                    queryCommand.ExecuteNonQuery();
                }

                element.Id = Connection.LastInsertRowId.ToString(CultureInfo.InvariantCulture);
                Cache.Set(element.Id, element);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// The row is deleted first. Then the cache entry for the object's runtime type is set to
        /// null and the object's Id is cleared, so that Id can no longer reach this object.
        /// </summary>
        public async Task DeleteAsync(IDatastoreObject datastoreObject)
        {
            await DeleteAsync(GetTableName(datastoreObject), datastoreObject.Id);
            Cache.Set(datastoreObject.Id, null, datastoreObject.GetType());
            datastoreObject.Id = null;
        }

        /// <summary>
        /// Runs Delete on the exclusive scheduler so it does not overlap other queued writes.
        /// </summary>
        public Task<bool> DeleteAsync<T>(IEnumerable<T> datastoreObjects) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                return Delete(datastoreObjects);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        private Task DeleteAsync(string table, string id)
        {
            return Task.Factory.StartNew(() =>
            {
                using (var command = new SQLiteCommand("DELETE FROM " + EscapeName(table) + " WHERE Id = " + EscapeValue(id) + ";", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Reads on the concurrent scheduler. If a cached object exists for the id, that object is
        /// returned as it is, and the freshly read row is not applied to it.
        /// </summary>
        public async Task<T> GetAsync<T>(string id) where T : class, IDatastoreObject, new()
        {
            var data = await GetAsync(GetTableName<T>(), id);
            return data == null ? default(T) : Instantiate<T>(data);
        }

        /// <summary>
        /// Unlike GetAsync&lt;T&gt;, this writes the freshly read row into a cached object, so
        /// every holder of that instance sees the stored values.
        /// </summary>
        public async Task<T> GetAndReloadAsync<T>(string id) where T : class, IDatastoreObject, new() {
          var data = await GetAsync(GetTableName<T>(), id);
          return data == null ? default(T) : ReloadOrInstantiate<T>(data);
        }

        /// <summary>
        /// Loads every row of T's table. Rows whose Id is already cached return the cached
        /// instances unchanged.
        /// </summary>
        public async Task<T[]> GetAsync<T>() where T : class, IDatastoreObject, new()
        {
            List<T> objects = new List<T>();
            foreach (var data in await GetAsync(GetTableName<T>()))
            {
                T datastoreObject = Instantiate<T>(data);

                objects.Add(datastoreObject);
            }

            return objects.ToArray();
        }

        public async Task<T[]> GetAndReloadAsync<T>() where T : class, IDatastoreObject, new()
        {
            List<T> objects = new List<T>();
            foreach (var data in await GetAsync(GetTableName<T>()))
            {
                T datastoreObject = ReloadOrInstantiate<T>(data);

                objects.Add(datastoreObject);
            }

            return objects.ToArray();
        }

        /// <summary>
        /// The same as GetAsync&lt;T&gt;() but on the caller's thread, without the scheduler.
        /// </summary>
        public T[] GetSync<T>() where T : class, IDatastoreObject, new()
        {
            List<T> objects = new List<T>();
            foreach (var data in GetSync(GetTableName<T>()))
            {
                T datastoreObject = Instantiate<T>(data);

                objects.Add(datastoreObject);
            }

            return objects.ToArray();
        }

        /// <summary>
        /// Returns null when no row has this Id. Only the first match is read because of LIMIT 1.
        /// </summary>
        private Task<Dictionary<string, string>> GetAsync(string table, string id)
        {
            return Task.Factory.StartNew(() =>
            {
                using (var command = new SQLiteCommand("SELECT * FROM " + EscapeName(table) + " WHERE Id = " + EscapeValue(id) + " LIMIT 1;", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            return null;
                        }

                        var values = reader.GetValues();
                        return values.AllKeys.ToDictionary(key => key, key => values[key]);
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ConcurrentScheduler);
        }

        private Task<Dictionary<string, string>[]> GetAsync(string table)
        {
            return Task.Factory.StartNew(() =>
            {
                return GetSync(table);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ConcurrentScheduler);
        }

        /// <summary>
        /// Maps SQL NULL columns to null through IsDBNull. Position i in AllKeys lines up with
        /// reader ordinal i only while the column names in the result are distinct, because a
        /// repeated name would merge into one entry.
        /// </summary>
        private Dictionary<string, string>[] GetSync(string table)
        {
            using (var command = new SQLiteCommand("SELECT * FROM " + EscapeName(table) + ";", Connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    var datastoreObjects = new List<Dictionary<string, string>>();
                    while (reader.Read())
                    {
                        var values = reader.GetValues();

                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        for (int i = 0; i < values.AllKeys.Length; i++)
                        {
                            dictionary.Add(values.AllKeys[i], reader.IsDBNull(i) ? null : values[i]);
                        }
                        datastoreObjects.Add(dictionary);
                    }

                    return datastoreObjects.ToArray();
                }
            }
        }

        /// <summary>
        /// Follows a link table named &lt;ContainerTable&gt;_&lt;ElementTable&gt;, whose columns
        /// are &lt;Table&gt;Id. For example, a container table Lock and a T table Permission read
        /// [Lock_Permission] joined on [PermissionId] = [Permission].[Id], filtered by [LockId].
        /// </summary>
        public Task<T[]> GetLinkedAsync<T>(IDatastoreObject container) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                string linkTableName = EscapeName(GetTableName(container) + "_" + GetTableName<T>());
                string linkTarget = EscapeName(GetTableName<T>());
                using (var command = new SQLiteCommand("SELECT " + linkTarget + ".* FROM " + linkTableName + " JOIN " + linkTarget + " ON " + linkTableName + "." + EscapeName(GetTableName<T>() + PrimaryKeyName) + " = " + linkTarget + "." + EscapeName(PrimaryKeyName) + " WHERE " + linkTableName + "." + EscapeName(GetTableName(container) + PrimaryKeyName) + " = " + EscapeValue(container.Id) + ";", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        List<T> datastoreObjects = new List<T>();
                        while (reader.Read())
                        {
                            var values = reader.GetValues();

                            datastoreObjects.Add(Instantiate<T>(values.AllKeys.ToDictionary(key => key, key => values[key])));
                        }

                        return datastoreObjects.ToArray();
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Returns rows of T whose foreign key equals the container's Id, newest first by orderBy,
        /// up to limit rows. limit is added as raw text, for example "10".
        /// </summary>
        public Task<T[]> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, string orderBy, string limit) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                string table = EscapeName(GetTableName<T>());
                using (var command = new SQLiteCommand("SELECT * FROM " + table + " WHERE " + EscapeName(foreignKeyName) + " = " + EscapeValue(container.Id) + " ORDER BY " + EscapeName(orderBy) + " DESC LIMIT " + limit + ";", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        List<T> datastoreObjects = new List<T>();
                        while (reader.Read())
                        {
                            var values = reader.GetValues();

                            datastoreObjects.Add(Instantiate<T>(values.AllKeys.ToDictionary(key => key, key => values[key])));
                        }

                        return datastoreObjects.ToArray();
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        public Task<T[]> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, IDictionary<string, string> valuesToMatch) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                string table = EscapeName(GetTableName<T>());
                StringBuilder builder = new StringBuilder();
                List<SQLiteParameter> sqliteParameters = new List<SQLiteParameter>();
                int i = 0;
                foreach (KeyValuePair<string,string> kvp in valuesToMatch)
                {
                    string dummy = "value" + i++;
                    builder.Append(" AND ");
                    builder.Append(EscapeName(kvp.Key) + " = @" + dummy);

                    sqliteParameters.Add(new SQLiteParameter(dummy, kvp.Value));
                }
                sqliteParameters.Add(new SQLiteParameter("id", container.Id));

                using (var command = new SQLiteCommand("SELECT * FROM " + table + " WHERE " + EscapeName(foreignKeyName) + " = @id" + builder.ToString() + ";", Connection))
                {
                    command.Parameters.AddRange(sqliteParameters.ToArray());
                    using (var reader = command.ExecuteReader())
                    {
                        List<T> datastoreObjects = new List<T>();
                        while (reader.Read())
                        {
                            var values = reader.GetValues();

                            datastoreObjects.Add(Instantiate<T>(values.AllKeys.ToDictionary(key => key, key => values[key])));
                        }

                        return datastoreObjects.ToArray();
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Returns only the named columns as dictionaries instead of building objects. columns is
        /// enumerated several times (Any, Last, foreach), so it must give the same items each time.
        /// </summary>
        public Task<IList<IDictionary<string, string>>> GetLinkedAsync<T>(IDatastoreObject container, string foreignKeyName, IEnumerable<string> columns) where T : class, IDatastoreObject, new()
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }
            if (!columns.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(columns));
            }

            return Task.Factory.StartNew(() =>
            {
                StringBuilder columnsBuilder = new StringBuilder();
                var lastColumn = columns.Last();
                foreach (string column in columns)
                {
                    columnsBuilder.Append(EscapeName(column));
                    if (!column.Equals(lastColumn))
                        columnsBuilder.Append(',');
                }
                string table = EscapeName(GetTableName<T>());
                using (var command = new SQLiteCommand("SELECT " + columnsBuilder.ToString() + " FROM " + table + " WHERE " + EscapeName(foreignKeyName) + " = " + EscapeValue(container.Id) + ";", Connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        IList<IDictionary<string, string>> values = new List<IDictionary<string, string>>();
                        while (reader.Read())
                        {
                            var namevalues = reader.GetValues();

                            values.Add(namevalues.AllKeys.ToDictionary(key => key, key => namevalues[key]));
                        }

                        return values;
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// The transaction is started on the caller's thread, and the insert runs on the exclusive
        /// scheduler over the same connection, so it belongs to the transaction. A SQLiteException
        /// rolls back and returns false. Other exceptions leave the using block, whose Dispose ends
        /// the uncommitted transaction.
        /// </summary>
        public async Task<bool> ImportAsync<T>(T datastoreObject) where T : class, IDatastoreObject, new()
        {
            using (var transaction = Connection.BeginTransaction())
            {
                try
                {
                    datastoreObject.Id = await CreateAsync(GetTableName<T>(), datastoreObject.GetData());
                    Cache.Set(datastoreObject.Id, datastoreObject);
                    transaction.Commit();
                    return true;
                }
                catch (SQLiteException)
                {
                    transaction.Rollback();

                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the whole create script as one command. The file name is relative to the process
        /// working directory.
        /// </summary>
        private void Initialize()
        {
            using (var command = new SQLiteCommand(File.ReadAllText("DB-Create.sql"), Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A cached instance wins and the given data is ignored. Only a new instance is filled and
        /// cached. data must contain an Id key, or the indexer throws KeyNotFoundException.
        /// </summary>
        private T Instantiate<T>(Dictionary<string, string> data) where T : class, IDatastoreObject, new()
        {
            T datastoreObject;
            if (Cache.TryGet(data[PrimaryKeyName], out datastoreObject))
            {
                return datastoreObject;
            }

            datastoreObject = new T();
            datastoreObject.Id = data[PrimaryKeyName];
            datastoreObject.SetData(data);
            Cache.Set(datastoreObject.Id, datastoreObject);

            return datastoreObject;
        }

        /// <summary>
        /// Always applies the data, so a cached instance is updated in place. A new instance is
        /// cached before it is filled.
        /// </summary>
        private T ReloadOrInstantiate<T>(Dictionary<string, string> data) where T : class, IDatastoreObject, new()
        {
            T datastoreObject;
            if (!Cache.TryGet(data[PrimaryKeyName], out datastoreObject))
            {
                datastoreObject = new T();
                datastoreObject.Id = data[PrimaryKeyName];
                Cache.Set(datastoreObject.Id, datastoreObject);
            }

            datastoreObject.SetData(data);

            return datastoreObject;
        }

        /// <summary>
        /// Inserts one row into the &lt;ContainerTable&gt;_&lt;ElementTable&gt; link table, pairing
        /// the two Ids.
        /// </summary>
        public Task LinkAsync(IDatastoreObject container, IDatastoreObject element)
        {
            return Task.Factory.StartNew(() =>
            {
                string linkTableName = EscapeName(GetTableName(container) + "_" + GetTableName(element));
                using (var command = new SQLiteCommand("INSERT INTO " + linkTableName + " (" + EscapeName(GetTableName(container) + PrimaryKeyName) + ", " + EscapeName(GetTableName(element) + PrimaryKeyName) + ") VALUES (" + EscapeValue(container.Id) + ", " + EscapeValue(element.Id) + ");", Connection))
                {
                    command.ExecuteNonQuery();
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Writes the links in INSERT statements of at most 500 rows each. For example, 1203
        /// elements run two statements of 500 and a final one of 203. With exactly 1000, counter is
        /// 0 at the end, so the leftover builder, which holds only the statement start, is not run.
        /// The table name comes from the first element.
        /// </summary>
        public Task LinkAsync(IDatastoreObject container, IEnumerable<IDatastoreObject> elements)
        {
            return Task.Factory.StartNew(() =>
            {
                if (elements == null || !elements.Any())
                {
                    return;
                }

                string linkTableName = EscapeName(GetTableName(container) + "_" + GetTableName(elements.First()));

                // (X, Y), (X1, Y2), ...;
                string commandStart = "INSERT INTO " + linkTableName + " (" + EscapeName(GetTableName(container) + PrimaryKeyName) + ", " + EscapeName(GetTableName(elements.First()) + PrimaryKeyName) + ") VALUES ";
                StringBuilder builder = new StringBuilder();
                builder.Append(commandStart);
                bool first = true;
                int counter = 0;
                foreach (var element in elements)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        builder.Append(",");
                    }

                    builder.Append("(" + EscapeValue(container.Id) + ", " + EscapeValue(element.Id) + ")");
                    ++counter;

                    // At 500 rows the statement is run, and the builder starts a new statement
                    // with the first-item flag reset, so the next row gets no leading comma.
                    if (counter == 500)
                    {
                        builder.Append(";");
                        using (var command = new SQLiteCommand(builder.ToString(), Connection))
                        {
                            command.ExecuteNonQuery();
                        }

                        counter = 0;
                        builder.Clear();
                        builder.Append(commandStart);
                        first = true;
                    }
                }

                builder.Append(";");

                if (counter > 0) // command is not yet ended
                {
                    using (var command = new SQLiteCommand(builder.ToString(), Connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }

            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Writes every column from GetData back to the row with the object's Id, on the exclusive
        /// scheduler.
        /// </summary>
        public Task SaveAsync(IDatastoreObject datastoreObject)
        {
            return SaveAsync(GetTableName(datastoreObject), datastoreObject.Id, datastoreObject.GetData());
        }

        /// <summary>
        /// Runs one UPDATE per object and reuses a single command whose text and parameters are
        /// replaced each time. The table name comes from the first object, and each object's own
        /// GetData decides its columns.
        /// </summary>
        public Task SaveAsync<T>(IEnumerable<T> datastoreObjects) where T : class, IDatastoreObject, new()
        {
            return Task.Factory.StartNew(() =>
            {
                if (datastoreObjects == null || !datastoreObjects.Any())
                {
                    return;
                }

                using (var command = new SQLiteCommand("", Connection))
                {
                    List<string> keyValuePortions = new List<string>();
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();

                    var tableName = GetTableName(datastoreObjects.First());
                    foreach (var datastoreObject in datastoreObjects)
                    {
                        keyValuePortions.Clear();
                        parameters.Clear();

                        int i = 0;
                        foreach (KeyValuePair<string, string> kvp in datastoreObject.GetData())
                        {
                            string dummy = "value" + i++;
                            keyValuePortions.Add(EscapeName(kvp.Key) + " = @" + dummy);
                            parameters.Add(new SQLiteParameter(dummy, kvp.Value));
                        }
                        parameters.Add(new SQLiteParameter("id", datastoreObject.Id));

                        command.CommandText = "UPDATE " + EscapeName(tableName) + " SET " + String.Join(", ", keyValuePortions) + " WHERE Id = @id;";
                        command.Parameters.Clear();
                        command.Parameters.AddRange(parameters.ToArray());
                        command.ExecuteNonQuery();
                    }
                }

            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// The same write as SaveAsync(IDatastoreObject), but on the caller's thread, outside the
        /// scheduler.
        /// </summary>
        public void Save(IDatastoreObject datastoreObject)
        {
            Save(GetTableName(datastoreObject), datastoreObject.Id, datastoreObject.GetData());
        }

        /// <summary>
        /// Writes only the columns named in dataFields. GetData is called now, but the Where filter
        /// is lazy and runs when Save enumerates it on the scheduler thread.
        /// </summary>
        public Task SaveAsync(IDatastoreObject datastoreObject, string[] dataFields)
        {
            var dataPortion = datastoreObject.GetData().Where(pair => dataFields.Contains(pair.Key));
            return SaveAsync(GetTableName(datastoreObject), datastoreObject.Id, dataPortion);
        }

        private Task SaveAsync(string table, string id, IEnumerable<KeyValuePair<string, string>> data)
        {
            return Task.Factory.StartNew(() =>
            {
                Save(table, id, data);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        private void Save(string table, string id, IEnumerable<KeyValuePair<string, string>> data)
        {
            List<string> keyValuePortion = new List<string>();
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            int i = 0;
            foreach (KeyValuePair<string, string> kvp in data)
            {
                string dummy = "value" + i++;
                keyValuePortion.Add(EscapeName(kvp.Key) + " = @" + dummy);
                parameters.Add(new SQLiteParameter(dummy, kvp.Value));
            }
            parameters.Add(new SQLiteParameter("id", id));

            using (var command = new SQLiteCommand("UPDATE " + EscapeName(table) + " SET " + String.Join(", ", keyValuePortion) + " WHERE Id = @id;", Connection))
            {
                command.Parameters.AddRange(parameters.ToArray());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs Unlink on the exclusive scheduler so it is ordered with the other queued writes.
        /// </summary>
        public Task UnlinkAsync(IDatastoreObject container, IDatastoreObject element)
        {
            return Task.Factory.StartNew(() =>
            {
                Unlink(container, element);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        public Task UnlinkAsync(IDatastoreObject container, IEnumerable<IDatastoreObject> elements)
        {
            return Task.Factory.StartNew(() =>
            {
                Unlink(container, elements);
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        /// <summary>
        /// Removes the one link-table row that pairs the container's Id with the element's Id.
        /// </summary>
        public void Unlink(IDatastoreObject container, IDatastoreObject element)
        {
            string linkTableName = EscapeName(GetTableName(container) + "_" + GetTableName(element));
            using (var command = new SQLiteCommand("DELETE FROM " + linkTableName + " WHERE (" + EscapeName(GetTableName(container) + PrimaryKeyName) + " = " + EscapeValue(container.Id) + ") AND (" + EscapeName(GetTableName(element) + PrimaryKeyName) + " = " + EscapeValue(element.Id) + ");", Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the links to all the elements with one DELETE ... IN statement, without
        /// batching. The link table and column come from the first element.
        /// </summary>
        public void Unlink(IDatastoreObject container, IEnumerable<IDatastoreObject> elements)
        {
            if (elements == null || !elements.Any())
            {
                return;
            }

            string linkTableName = EscapeName(GetTableName(container) + "_" + GetTableName(elements.First()));

            StringBuilder builder = new StringBuilder();
            builder.Append("DELETE FROM " + linkTableName + " WHERE (" + EscapeName(GetTableName(container) + PrimaryKeyName) + " = " + EscapeValue(container.Id) + ") AND (" + EscapeName(GetTableName(elements.First()) + PrimaryKeyName) + " IN (");
            bool first = true;
            foreach (var element in elements)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(",");
                }

                builder.Append(EscapeValue(element.Id));
            }
            builder.Append("));");

            using (var command = new SQLiteCommand(builder.ToString(), Connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Column names, raw values and filter values are joined into the SQL as given, so a raw
        /// value can be an expression and text values must come already quoted. For example,
        /// columns ["[A]"], rawValues ["A + 1"], filter "Id" and values ["3", "4"] give UPDATE [T]
        /// SET [A] = A + 1 WHERE [Id] IN (3,4).
        /// </summary>
        private Task UpdateFilteredRowsWithCustomValues<T>(string filterColumn, IEnumerable<string> filterValues, IReadOnlyList<string> columns, IReadOnlyList<string> rawValues) where T : class, IDatastoreObject, new()
        {
          if (columns == null || rawValues == null) {
            throw new ArgumentNullException();
          }

          // Each column needs exactly one raw value. The counts are checked before the task is
          // queued, so a mismatch throws on the caller's thread.
          if (columns.Count != rawValues.Count)
          {
            throw new ArgumentOutOfRangeException();
          }

          return Task.Factory.StartNew(() =>
          {
            List<string> customValuesBuilder = new List<string>(columns.Count);
            for (int i = 0; i < columns.Count; ++i)
            {
              customValuesBuilder.Add(columns[i] + " = " + rawValues[i]);
            }

            using (var command = new SQLiteCommand("UPDATE " + EscapeName(GetTableName(new T())) + " SET " + string.Join(",", customValuesBuilder) + " WHERE " + EscapeName(filterColumn) + " IN (" + string.Join(",", filterValues) + ");", Connection)) {
              command.ExecuteNonQuery();
            }
          }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        public Task ExecuteCustomCommandAsync(string sqlCommand)
        {
            return ExecuteCustomCommandAsync<SQLiteParameter>(sqlCommand, null);
        }

        /// <summary>
        /// parameters may be null, or a collection of SQLiteParameter such as an array or a List.
        /// Any other sequence throws before the task is queued. The command runs on the exclusive
        /// scheduler.
        /// </summary>
        public Task ExecuteCustomCommandAsync<T>(string sqlCommand, IEnumerable<T> parameters)
        {
            if (sqlCommand == null)
            {
                throw new ArgumentNullException(nameof(sqlCommand));
            }
            if (parameters != null && !( parameters is IReadOnlyCollection<SQLiteParameter>))
            {
                throw new ArgumentException(nameof(parameters));
            }

            return Task.Factory.StartNew(() =>
            {
                using (var command = new SQLiteCommand(sqlCommand, Connection))
                {
                    if (parameters != null)
                        command.Parameters.AddRange(parameters.ToArray());
                    command.ExecuteNonQuery();
                }
            }, CancellationToken.None, TaskCreationOptions.None, Schedulers.ExclusiveScheduler);
        }

        public void FlushCache()
        {
            Cache.Flush();
        }

        /// <summary>
        /// The transaction belongs to the shared connection, so commands queued afterwards on any
        /// scheduler run inside it until it ends.
        /// </summary>
        public DatastoreTransaction StartTransaction()
        {
            return new SQLiteDatastoreTransaction(Connection.BeginTransaction());
        }

        /// <summary>
        /// Reports whether the file existed on the last pass of the constructor's open loop, not
        /// before the first pass.
        /// </summary>
        public bool DidAlreadyExist { get { return BackingFieldDidAlreadyExist; } }
    }
}
