using System;

namespace MobileNfcReader.Gui.Models
{
    internal class SQLiteUpdateInformation
    {
        /// <summary>
        /// If true <see cref="UpdateFunction"/> will be executed before <see cref="UpdateScriptName"/> SQL script.
        /// Otherwise the SQL script will be executed before the function.
        /// </summary>
        public bool ExecuteActionFirst { get; private set; }

        /// <summary>
        /// Name of the update SQL script in the resource file. Can be null.
        /// </summary>
        public string UpdateScriptName { get; private set; }

        /// <summary>
        /// Inline function which should be executed to update the datastore. Can be null.
        /// </summary>
        public Func<bool> UpdateFunction { get; private set; }

        public SQLiteUpdateInformation(Func<bool> updateFunction, string updateScriptName, bool executeActionFirst)
        {
            UpdateFunction = updateFunction;
            UpdateScriptName = updateScriptName;
            ExecuteActionFirst = executeActionFirst;
        }

        public SQLiteUpdateInformation(Func<bool> updateFunction)
        {
            UpdateFunction = updateFunction;
            UpdateScriptName = null;
            ExecuteActionFirst = true;
        }

        public SQLiteUpdateInformation(string updateScriptName)
        {
            UpdateFunction = null;
            UpdateScriptName = updateScriptName;
            ExecuteActionFirst = false;
        }
    }
}
