/*
 * Holds a typed list of Action items and loads the actions of a workflow event from the workflow
 * database. The DAC settings given at construction are kept. GetWorklistItemActions uses them to
 * fill and return a new collection, leaving the current one unchanged.
 */
using SourceCode.Data.DacClient;
using System;
using System.Collections;
using System.Data;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class Actions : CollectionBase
    {
        /// <summary>
        /// Settings for the workflow database; each collection returned by GetWorklistItemActions
        /// is given these same settings.
        /// </summary>
        private SourceCode.Data.DacSettings _workflowDacSettings;

        /// <summary>
        /// Builds the settings from the connection string through
        /// HelperFunctions.CreateDacSettings, then defers to the settings constructor.
        /// </summary>
        public Actions(string workflowConnectionString)
            : this(HelperFunctions.CreateDacSettings(workflowConnectionString))
        {
        }

        public Actions(SourceCode.Data.DacSettings workflowDacSettings) : base()
        {
            _workflowDacSettings = workflowDacSettings;
        }

        public void Add(Action item)
        {
            InnerList.Add(item);
        }

        public void Remove(Action item)
        {
            InnerList.Remove(item);
        }

        /// <summary>
        /// Typed access by position; the getter casts the stored object back to Action.
        /// </summary>
        public Action this[int i]
        {
            get
            {
                return (Action)InnerList[i];
            }

            set
            {
                InnerList[i] = value;
            }
        }

        /// <summary>
        /// Retrieve event actions directly from the database.
        /// </summary>
        public Actions GetWorklistItemActions(int procID, int eventID)
        {
            var actions = new Actions(_workflowDacSettings);

            // Both ids must be positive; zero or a negative value throws before any database call
            // is made.
            if (procID <= 0)
            {
                throw new Exception("Parameter ProcessID not set.");
            }

            if (eventID <= 0)
            {
                throw new Exception("Parameter EventID not set.");
            }

            using (DacCommand command = _workflowDacSettings.CreateCommand("[Server].[soGetEventActions]", System.Data.CommandType.StoredProcedure))
            {
                command.Parameters.AddWithValue("@ProcID", procID);
                command.Parameters.AddWithValue("@EventID", eventID);

                using (IDataReader rdr = command.ExecuteReader())
                {
                    // The ordinal is looked up once and reused for each row; Name and DisplayName
                    // are both read from that same column.
                    int nameOrdinal = rdr.GetOrdinal("Name");
                    while (rdr.Read())
                    {
                        var action = new Action();
                        action.Name = rdr.GetString(nameOrdinal);
                        action.DisplayName = rdr.GetString(nameOrdinal);

                        actions.Add(action);
                    }
                }
            }

            return actions;
        }
    }
}
