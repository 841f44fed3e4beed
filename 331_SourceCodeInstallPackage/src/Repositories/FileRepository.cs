/*
 * Keeps an install record keyed by target ID and persists it as an XML file at Location. The
 * constructor loads any existing file, TargetCompleted adds or extends an entry after each target
 * runs, and the owner methods track which owners still rely on an entry so CanUninstall can decide
 * whether removal is allowed. TargetHasRun reports whether a target already succeeded for a
 * version.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;
using SourceCode.Install.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SourceCode.Install.Package.Repositories;

public class FileRepository : Dictionary<string, IRepositoryEntry>, IRepository
{
    public FileRepository(string fileName, string version)
    {
        Location = fileName;
        // Load runs before Version is set, so Version only marks history recorded after
        // construction.
        Load();
        Version = version;
    }

    public string Location { get; set; }
    public string Version { get; set; }

    public void Load()
    {
        try
        {
            if (File.Exists(Location))
            {
                Log.Write("Load existing repository: {0}", Location);
                var repo = new XmlDocument();
                repo.Load(Location);
                // Entries are replaced entirely; a failure part-way through is logged and keeps
                // whatever was added before it.
                Clear();
                foreach (XmlNode node in repo.DocumentElement.ChildNodes)
                {
                    var entry = new FileRepositoryEntry(node);
                    Add(entry.TargetID, new FileRepositoryEntry(node));
                }
            }
            else
            {
                Log.Write($"No existing repository to load. New repository location: {Location}");
            }
        }
        catch (Exception x)
        {
            Log.WriteWarning("Could not load the install repository: {0}", x.ToString());
        }
    }

    public void Save()
    {
        // Fallback folder, used only when writing to Location is denied.
        var backupAltLocation = Path.Combine(DefaultFolderPaths.GetUsersTempPath(), @"CALRELIO Backup\Program Files (x86)\CALRELIO\Setup\");

        if (!Directory.Exists(backupAltLocation))
        {
            Directory.CreateDirectory(backupAltLocation);
        }

        var repo = new XmlDocument();
        try
        {
            repo.LoadXml("<FileRepository />");
            foreach (var entry in Values)
            {
                repo.DocumentElement.AppendChild(repo.ImportNode((XmlNode)entry.Save(), true));
            }
            // Creates the folder first, so the first save works when it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(Location));
            repo.Save(Location);
        }
        catch (UnauthorizedAccessException)
        {
            // Writes the same file name into the temp fallback; an error from this write is not
            // caught here.
            repo.Save(Path.Combine(backupAltLocation, Path.GetFileName(Location)));
        }
        catch (Exception x)
        {
            Log.WriteWarning("Could not save the install repository: {0}", x.ToString());
        }
    }

    public void TargetCompleted(object sender, EventArgs e)
    {
        var args = e as TargetCompletedEventArgs;
        var target = args.Target;
        if (ContainsKey(target.ID))
        {
            //target has run before, add history item
            this[target.ID].UpdateHistory(target, Version, args.Success);
        }
        else
        {
            this.Add(target.ID, new FileRepositoryEntry(target, Version, args.Success));
        }
    }

    /// <summary>
    /// Returns true when the id is empty or unknown. Otherwise deprecated owners and ownerName are
    /// removed from the entry, and the result is true only when no owners remain: for owners {A, B}
    /// and ownerName A, B is left and the result is false. The removal changes only the in-memory
    /// entry until Save runs.
    /// </summary>
    public bool CanUninstall(string id, string ownerName)
    {
        Log.WriteDebug($"Start");
        if (!string.IsNullOrEmpty(id))
        {
            Log.WriteDebug($"id: {id}");
            Log.WriteDebug($"ownername: {ownerName}");
            if (ContainsKey(id))
            {
                // Aggregate throws on an empty sequence, so owners are joined for logging only
                // when at least one exists.
                if (this[id].EntryOwners.Count > 0)
                {
                    Log.WriteDebug($"EntryOwners before removing deprecated owners: {this[id].EntryOwners.Aggregate((current, next) => $"{current}, {next}")}");
                }
                RemoveAllDepricatedOwners(id, DepricatedEntryOwners.RemovedEntryOwners);

                if (this[id].EntryOwners.Contains(ownerName))
                {
                    Log.WriteDebug("Removing owner");
                    this[id].EntryOwners.Remove(ownerName);
                }

                Log.WriteDebug($"Entry owner count: {this[id].EntryOwners.Count}");
                if (this[id].EntryOwners.Count > 0)
                {
                    Log.WriteDebug($"EntryOwners: {this[id].EntryOwners.Aggregate((current, next) => $"{current}, {next}")}");
                }

                return this[id].EntryOwners.Count == 0;
            }
        }
        Log.WriteDebug($"CanUninstall - true");
        return true;
    }

    /// <summary>
    /// Indexes by id without checking, so an unknown id throws KeyNotFoundException; CanUninstall
    /// calls it only after ContainsKey.
    /// </summary>
    public void RemoveAllDepricatedOwners(string id, List<string> depricatedOwners)
    {
        Log.WriteDebug($"Start");
        foreach (var owner in depricatedOwners)
        {
            if (this[id].EntryOwners.Contains(owner))
            {
                Log.WriteDebug($"Removing deprecated owner: {owner}");
                this[id].EntryOwners.Remove(owner);
            }
        }
        Log.WriteDebug($"Done");
    }

    /// <summary>
    /// Ignores empty names and ids and never adds the same owner twice; an unknown id is only
    /// logged, so an entry must exist before it can get owners.
    /// </summary>
    public void AddOwner(string id, string ownerName)
    {
        if (string.IsNullOrEmpty(ownerName))
        {
            return;
        }

        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (ContainsKey(id))
        {
            if (!this[id].EntryOwners.Contains(ownerName))
            {
                this[id].EntryOwners.Add(ownerName);

                Log.WriteDebug("Added {0} as owner of {1}", ownerName, id);
            }
        }
        else
        {
            Log.Write("Could not link entry to owner.");
        }
    }

    /// <summary>
    /// True only if some recorded run of that version, compared case-insensitively, succeeded; runs
    /// of "1.0" that all failed give false.
    /// </summary>
    public bool TargetHasRun(string iD, string version)
    {
        return ContainsKey(iD) && this[iD].EntryHistory.Any(history => history.Version.Equals(version, StringComparison.OrdinalIgnoreCase) && history.Success);
    }
}
