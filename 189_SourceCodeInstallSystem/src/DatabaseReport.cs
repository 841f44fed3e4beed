/*
 * Compares two database schema snapshots and records each difference found as a readable message.
 * The constructor runs one pass each for tables (with their columns, indexes and constraints),
 * functions, stored procedures, synonyms and users. Each pass matches items by name, or by schema
 * plus name for procedures and functions. It reports items found on only one side, checks selected
 * fields of matched pairs, then sorts its list. Save writes the report and, when asked, every
 * object of both databases to separate folders.
 */
using SourceCode.Install.System.Database;
using SourceCode.Install.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Install.System
{
    [Serializable]
    public class DatabaseReport
    {
        /// <summary>
        /// These message lists are filled by the constructor, and each is sorted alphabetically
        /// once its pass finishes. Column, index and constraint differences share MismatchedTables
        /// with table-level messages.
        /// </summary>
        public List<string> MismatchedTables { get; set; } = new List<string>();
        public List<string> MismatchedSynonymns { get; set; } = new List<string>();
        public List<string> MismatchedUsers { get; set; } = new List<string>();
        public List<string> MismatchedProcs { get; set; } = new List<string>();
        public List<string> MismatchedFunction { get; set; } = new List<string>();

        /// <summary>
        /// Leaves every list empty and both databases null, so a deep Save writes only the report.
        /// </summary>
        private DatabaseReport()
        { }

        /// <summary>
        /// These are kept only so a deep Save can write the full left and right objects. They are
        /// set only when both inputs are non-null.
        /// </summary>
        private Database.Database LeftDb { get; }
        private Database.Database RightDb { get; }

        public DatabaseReport(Database.Database leftDatabase, Database.Database rightDatabase)
        {
            // If either side is null, nothing is compared. All lists stay empty and LeftDb/RightDb
            // stay null, which also turns off the deep part of Save.
            if (leftDatabase == null || rightDatabase == null) return; 
            LeftDb = leftDatabase; 
            RightDb = rightDatabase;

            // Tables
            CompareTables(leftDatabase.Tables, rightDatabase.Tables); 
            // Functions 
            CompareFunctions(leftDatabase.Functions, rightDatabase.Functions); 
            // Procs 
            CompareStoredProcs(leftDatabase.StoredProcs, rightDatabase.StoredProcs); 
            // Synonymn 
            CompareSynonymns(leftDatabase.Synonymns, rightDatabase.Synonymns); 
            // SQL Logins 
            CompareUsers(leftDatabase.Users, rightDatabase.Users);
        }
            
        /// <summary>
        /// Always writes the report itself; with deep set and both databases known, it also writes
        /// one file per table, function, procedure, view and synonym under "Left" and "Right"
        /// folders named after the report path.
        /// </summary>
        public void Save(string path, bool deep)
        {
            // The report is written first, so it exists even when the deep output is skipped.
            SerializationHelper.Save(path, this);

            // Deep output needs both databases, so a report built from a null side, or through the
            // private constructor, stops here.
            if (!deep || LeftDb == null || RightDb == null) return;

            // The folder name is the path with its extension text removed. For example,
            // "C:\out\db.xml" gives "C:\out\db", and a table then lands in
            // "C:\out\db\Left\Tables\<name>". Replace removes every occurrence of that text, not
            // only the trailing one.
            string folder = path.Replace(Path.GetExtension(path), string.Empty);
            string leftPath = Path.Combine(folder, "Left");
            string rightPath = Path.Combine(folder, "Right");

            // Each object is saved under a subfolder for its kind and named by its own Name. Views
            // are written here even though the constructor does not compare them.
            LeftDb.Tables.ForEach(t => t.Save(Path.Combine(leftPath, "Tables", t.Name)));
            RightDb.Tables.ForEach(t => t.Save(Path.Combine(rightPath, "Tables", t.Name)));
            LeftDb.Functions.ForEach(t => t.Save(Path.Combine(leftPath, "Functions", t.Name)));
            RightDb.Functions.ForEach(t => t.Save(Path.Combine(rightPath, "Functions", t.Name)));
            LeftDb.StoredProcs.ForEach(t => t.Save(Path.Combine(leftPath, "StoredProcs", t.Name)));
            RightDb.StoredProcs.ForEach(t => t.Save(Path.Combine(rightPath, "StoredProcs", t.Name)));
            LeftDb.Views.ForEach(t => t.Save(Path.Combine(leftPath, "Views", t.Name)));
            RightDb.Views.ForEach(t => t.Save(Path.Combine(rightPath, "Views", t.Name)));
            LeftDb.Synonymns.ForEach(t => t.Save(Path.Combine(leftPath, "Synonymns", t.Name)));
            RightDb.Synonymns.ForEach(t => t.Save(Path.Combine(rightPath, "Synonymns", t.Name)));
        }

        /// <summary>
        /// Users are matched by Name alone. For a matched pair, Type and Roles are compared as
        /// whole strings, so roles listed in a different order count as a mismatch.
        /// </summary>
        private void CompareUsers(List<User> leftUsers, List<User> rightUsers)
        {
            List<string> processedUsers = new List<string>();
            foreach (User usr in leftUsers)
            {
                User equalTable = rightUsers.FirstOrDefault(target => target.Name == usr.Name);
                if (equalTable == null)
                {
                    MismatchedUsers.Add($"User missing in right side: {usr.Name}");
                }
                else
                {
                    if (!equalTable.Type.Equals(usr.Type))
                    {
                        MismatchedUsers.Add($"User {usr.Name} type does not match. {usr.Type} != {equalTable.Type}");
                    }
                    if (!equalTable.Roles.Equals(usr.Roles))
                    {
                        MismatchedUsers.Add($"User {usr.Name} roles not match. {usr.Roles} != {equalTable.Roles}");
                    }
                }
                // Every left name is recorded whether or not it matched. The second loop therefore
                // reports only right users whose name never appears on the left.
                processedUsers.Add(usr.Name);
            }
            foreach (User usr in rightUsers)
            {
                if (!processedUsers.Contains(usr.Name) && leftUsers.FirstOrDefault(target => target.Name == usr.Name) == null)
                {
                    MismatchedUsers.Add($"User missing in left side: {usr.Name}");
                }
            }
            // Sorting merges the right-missing, left-missing and mismatch messages into one
            // alphabetical order instead of grouping them by kind.
            MismatchedUsers.Sort();
        }

        /// <summary>
        /// Tables are matched by Name only. A table found on one side only gets a single message,
        /// while matched pairs go on to column, index and constraint checks that add to the same
        /// list.
        /// </summary>
        private void CompareTables(List<Table> leftTables, List<Table> rightTables)
        {
            List<string> processedTables = new List<string>();
            foreach (Table table in leftTables)
            {
                Table equalTable = rightTables.FirstOrDefault(target => target.Name == table.Name);
                if (equalTable == null)
                {
                    MismatchedTables.Add($"Table missing in right side: {table.Name}");
                }
                else
                {
                    // These checks run only for tables present on both sides, and their messages
                    // are sorted together with the table messages at the end.
                    CompareColumns(table, equalTable);
                    CompareIndexes(table, equalTable);
                    CompareConstraints(table, equalTable);
                }
                processedTables.Add(table.Name);
            }
            foreach (Table table in rightTables)
            {
                if (!processedTables.Contains(table.Name) && leftTables.FirstOrDefault(target => target.Name == table.Name) == null)
                {
                    MismatchedTables.Add($"Table missing in left side: {table.Name}");
                }
            }
            MismatchedTables.Sort();
        }

        /// <summary>
        /// Constraints are checked in two passes by name. The first pass reports constraints
        /// missing on the right and type changes; the second reports those missing on the left. A
        /// constraint found on both sides is compared only in the first pass. Messages use the left
        /// table's name, which equals the right's because the tables were matched by name.
        /// </summary>
        private void CompareConstraints(Table table, Table comp)
        {
            foreach (Constraint constraint in table.Constraints)
            {
                Constraint equalConstraint = comp.Constraints.FirstOrDefault(target => target.Name == constraint.Name);
                if (equalConstraint == null)
                {
                    MismatchedTables.Add($"Right Table {table.Name} is missing constraint: {constraint.Name}");
                }
                else
                {
                    if (equalConstraint.Type != constraint.Type)
                    {
                        MismatchedTables.Add($"{table.Name} constraint {constraint.Name} type does not match [left Definition: {constraint.Type}] [right Definition: {equalConstraint.Type}]");
                    }
                }
            }
            foreach (Constraint constraint in comp.Constraints)
            {
                Constraint equalConstraint = table.Constraints.FirstOrDefault(target => target.Name == constraint.Name);
                if (equalConstraint == null)
                {
                    MismatchedTables.Add($"Left Table {table.Name} is missing constraint: {constraint.Name}");
                }
            }
        }

        /// <summary>
        /// Follows the same two-pass shape as the constraint check. For an index present on both
        /// sides, only Columns is compared.
        /// </summary>
        private void CompareIndexes(Table table, Table comp)
        {
            foreach (Index index in table.Indexes)
            {
                Index equalIndex = comp.Indexes.FirstOrDefault(target => target.Name == index.Name);
                if (equalIndex == null)
                {
                    MismatchedTables.Add($"Right Table {table.Name} is missing index: {index.Name}");
                }
                else
                {
                    if (equalIndex.Columns != index.Columns)
                    {
                        MismatchedTables.Add($"{table.Name} index {index.Name} columns does not match [left Column: {index.Columns}] [right Column: {equalIndex.Columns}]");
                    }
                }
            }
            foreach (Index index in comp.Indexes)
            {
                Index equalIndex = table.Indexes.FirstOrDefault(target => target.Name == index.Name);
                if (equalIndex == null)
                {
                    MismatchedTables.Add($"Left Table {table.Name} is missing index: {index.Name}");
                }
            }
        }

        /// <summary>
        /// For a matched column, nullability and data type are each checked, so one column can
        /// yield two messages. For example, a column that is nullable int on the left and non-null
        /// bigint on the right produces both.
        /// </summary>
        private void CompareColumns(Table table, Table comp)
        {
            foreach (Column column in table.Columns)
            {
                Column equalColumn = comp.Columns.FirstOrDefault(target => target.Name == column.Name);
                if (equalColumn == null)
                {
                    MismatchedTables.Add($"Right Table {table.Name} is missing column: {column.Name}");
                }
                else
                {
                    if (equalColumn.Nullable != column.Nullable)
                    {
                        MismatchedTables.Add($"{table.Name} column {column.Name} nullable state does not match [left nullable: {column.Nullable}] [right nullable: {equalColumn.Nullable}]");
                    }
                    if (equalColumn.DataType != column.DataType)
                    {
                        MismatchedTables.Add($"{table.Name} column {column.Name} data type does not match [left type: {column.DataType}] [right type: {equalColumn.DataType}]");
                    }
                }
            }
            foreach (Column column in comp.Columns)
            {
                Column equalColumn = table.Columns.FirstOrDefault(target => target.Name == column.Name);
                if (equalColumn == null)
                {
                    MismatchedTables.Add($"Left Table {table.Name} is missing column: {column.Name}");
                }
            }
        }

        /// <summary>
        /// Synonyms are matched by name. For a matched pair only BaseObject is compared, and the
        /// message shows neither value.
        /// </summary>
        private void CompareSynonymns(List<Synonymn> leftSynonymns, List<Synonymn> rightSynonymns)
        {
            List<string> processedSynonymns = new List<string>();
            foreach (Synonymn syn in leftSynonymns)
            {
                Synonymn equalTable = rightSynonymns.FirstOrDefault(target => target.Name == syn.Name);
                if (equalTable == null)
                {
                    MismatchedSynonymns.Add($"Synonymn missing in right side: {syn.Name}");
                }
                else
                {
                    if (!equalTable.BaseObject.Equals(syn.BaseObject))
                    {
                        MismatchedSynonymns.Add($"Synonymn {syn.Name} base object does not match.");
                    }
                }
                processedSynonymns.Add(syn.Name);
            }
            foreach (Synonymn syn in rightSynonymns)
            {
                if (!processedSynonymns.Contains(syn.Name) && leftSynonymns.FirstOrDefault(target => target.Name == syn.Name) == null)
                {
                    MismatchedSynonymns.Add($"Synonymn missing in left side: {syn.Name}");
                }
            }
            MismatchedSynonymns.Sort();
        }

        /// <summary>
        /// Procedures are matched on both Schema and Name, so dbo.P and sales.P are distinct. The
        /// processed list holds "schema.name" strings to mirror that key. Definitions of matched
        /// pairs are compared with Equals on Content, and the text is not normalized first.
        /// </summary>
        private void CompareStoredProcs(List<StoredProc> leftProcs, List<StoredProc> rightProcs)
        {
            List<string> processedProces = new List<string>();
            foreach (StoredProc proc in leftProcs)
            {
                string fullName = $"{proc.Schema}.{proc.Name}";
                StoredProc equalTable = rightProcs.FirstOrDefault(target => target.Name == proc.Name && target.Schema == proc.Schema);
                if (equalTable == null)
                {
                    MismatchedProcs.Add($"Stored Proc missing in right side: {fullName}");
                }
                else
                {
                    if (!equalTable.Content.Equals(proc.Content))
                    {
                        MismatchedProcs.Add($"Stored Proc {fullName} definition does not match");
                    }
                }
                processedProces.Add(fullName);
            }
            foreach (StoredProc proc in rightProcs)
            {
                string fullName = $"{proc.Schema}.{proc.Name}";
                if (!processedProces.Contains(fullName) && leftProcs.FirstOrDefault(target => target.Name == proc.Name && target.Schema == proc.Schema) == null)
                {
                    MismatchedProcs.Add($"Stored Proc missing in left side: {fullName}");
                }
            }
            MismatchedProcs.Sort();
        }

        /// <summary>
        /// Mirrors the stored procedure pass: schema plus name is the key, Content is compared for
        /// matched pairs, and messages go to MismatchedFunction.
        /// </summary>
        private void CompareFunctions(List<Function> leftFunctions, List<Function> rightFunctions)
        {
            List<string> processedFunctions = new List<string>();
            foreach (Function func in leftFunctions)
            {
                string fullName = $"{func.Schema}.{func.Name}";
                Function equalTable = rightFunctions.FirstOrDefault(target => target.Name == func.Name && target.Schema == func.Schema);
                if (equalTable == null)
                {
                    MismatchedFunction.Add($"Function missing in right side: {fullName}");
                }
                else
                {
                    if (!equalTable.Content.Equals(func.Content))
                    {
                        MismatchedFunction.Add($"Function {fullName} definition does not match");
                    }
                }
                processedFunctions.Add(fullName);
            }
            foreach (Function func in rightFunctions)
            {
                string fullName = $"{func.Schema}.{func.Name}";
                if (!processedFunctions.Contains(fullName) && leftFunctions.FirstOrDefault(target => target.Name == func.Name && target.Schema == func.Schema) == null)
                {
                    MismatchedFunction.Add($"Function missing in left side: {fullName}");
                }
            }
            MismatchedFunction.Sort();
        }
    }
}
