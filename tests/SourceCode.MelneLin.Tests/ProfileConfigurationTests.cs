/*
 * Saves a MelneLin profile and loads it back, with XDG_DATA_HOME pointed at a fresh temp folder so
 * that the run starts with no stored profile. Before saving, LoadConfig answers null; after
 * saving, the loaded copy carries every field that was set. The finally block clears the variable
 * and deletes whatever the save created, wherever it landed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.MelneLin;
using SourceCode.MelneLin.Environment;
using Xunit;

namespace SourceCode.MelneLin.Tests
{
    public class ProfileConfigurationTests
    {
        [Fact]
        public void TheProfileIsSavedToTheUsersFolderAndReadBack()
        {
            // The N format gives a name without hyphens that is unique to this run.
            string data = Path.Combine(Path.GetTempPath(), "melnelin-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                // Nothing has been stored yet, so loading gives null rather than defaults.
                Assert.Null(Shared.LoadConfig(new MelneLinProfileConfiguration()));

                var profile = new MelneLinProfileConfiguration { QATLocation = 2, SelectedPage = "Recent" };
                profile.QATVisable = new List<bool> { true, false };
                profile.RecentProject = new List<RecentProject> { new RecentProject { Name = "Leave", Path = @"C:\Projects\Leave" } };
                Shared.SaveConfig(profile);

                MelneLinProfileConfiguration loaded = Shared.LoadConfig(new MelneLinProfileConfiguration());
                Assert.Equal(2, loaded.QATLocation);
                Assert.Equal("Recent", loaded.SelectedPage);
                // The QATVisable flags come back in their order.
                Assert.Equal(new[] { true, false }, loaded.QATVisable);
                // The single recent project keeps its Windows path verbatim.
                Assert.Equal(@"C:\Projects\Leave", Assert.Single(loaded.RecentProject).Path);
            }
            finally
            {
                // The variable is cleared before the cleanup, so later tests see the usual
                // environment.
                System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                // The profile's folders are named with backslashes, which are no separators here: they stand beside
                // the data folder, and beside the home folder for the one the profile makes under it.
                string home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                // Matches the data folder and anything named with it as a prefix, plus siblings of
                // home whose names start with home's name and a backslash.
                var made = Directory.GetFileSystemEntries(Path.GetTempPath()).Where(e => Path.GetFileName(e).StartsWith(Path.GetFileName(data)))
                    .Concat(Directory.GetFileSystemEntries(Path.GetDirectoryName(home)).Where(e => Path.GetFileName(e).StartsWith(Path.GetFileName(home) + "\\")));
                foreach (string entry in made)
                {
                    // An entry may be a folder or a file, and folders are deleted with their
                    // contents.
                    if (Directory.Exists(entry)) Directory.Delete(entry, true);
                    else File.Delete(entry);
                }
            }
        }
    }
}
