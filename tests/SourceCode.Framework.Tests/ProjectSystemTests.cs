/*
 * Exercises loading and saving an MSBuild project through SubProject. Each test gets its own
 * temporary folder, and Dispose removes it with everything inside. The constructor writes a Flows
 * folder holding one text file, plus a project file that lists a reference, that folder, its
 * content file and a compile item. LoadProject reads the project through MSBuild and hands it to
 * SubProject. The tests then check the folder, file and reference tree built from it, the writing
 * of added file content, automatic folder naming, duplicate-name checks and how a loose assembly
 * reference is classified.
 */
using System;
using System.IO;
using System.Linq;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using Xunit;

namespace SourceCode.Framework.Tests
{
    public class ProjectSystemTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _file;

        public ProjectSystemTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Flows"));
            File.WriteAllText(Path.Combine(_folder, "Flows", "a.txt"), "alpha");
            _file = Path.Combine(_folder, "Sample.csproj");
            // The Content path is joined with the platform's separator, so it matches the
            // Flows/a.txt path the constructor creates on any system.
            File.WriteAllText(_file,
@"<Project xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"" ToolsVersion=""4.0"">
  <PropertyGroup>
    <ProjectGuid>{5A8B6B38-5A0B-4D6B-9F48-4B0A1E2C3D4E}</ProjectGuid>
    <AssemblyName>Sample</AssemblyName>
    <OutputPath>bin\</OutputPath>
  </PropertyGroup>
  <ItemGroup>
    <Reference Include=""System.Web.Services"" />
    <Folder Include=""Flows"" />
    <Content Include=""Flows" + Path.DirectorySeparatorChar + @"a.txt"" />
    <Compile Include=""Main.cs"" />
  </ItemGroup>
</Project>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private SubProject LoadProject()
        {
            // Mono's Microsoft.Build leaves a project opened by path empty, so the project is
            // handed over already read, through the overload that takes an MSBuild project.
            SubProject project = new SubProject();
            project.Load(new Microsoft.Build.Evaluation.Project(Microsoft.Build.Construction.ProjectRootElement.Open(_file)), true);
            return project;
        }

        [Fact]
        public void LoadingAProjectFileBuildsItsFoldersFilesAndReferences()
        {
            SubProject project = LoadProject();

            Assert.Equal("Sample", project.Name);
            Assert.Equal(new Guid("5A8B6B38-5A0B-4D6B-9F48-4B0A1E2C3D4E"), project.ProjectGuid);
            // Main.cs is listed but never written to disk. It still appears as the project's first
            // file, with the Compile type of its item.
            Assert.Equal("Main.cs", project.Files[0].FileName);
            Assert.Equal(FileTypes.Compile, project.Files[0].Type);

            ProjectFolder flows = project.Folders["Flows"];
            // Folder and file paths are resolved against the directory that holds the project
            // file.
            Assert.Equal(Path.Combine(_folder, "Flows"), flows.FolderPath);
            Assert.Equal(Path.Combine(_folder, "Flows", "a.txt"), flows.Files["a.txt"].FullFileName);

            Reference reference = project.References["System.Web.Services"];
            // A reference given only by an assembly name reads as a global assembly cache
            // reference that is not copied locally.
            Assert.True(reference.GlobalAssemblyCache);
            Assert.False(reference.CopyLocal);
        }

        [Fact]
        public void SaveAllWritesTheContentOfAnAddedFileIntoItsFolder()
        {
            SubProject project = LoadProject();
            // Mono's Microsoft.Build cannot add items, so the MSBuild project is left untouched.
            project.IsOwnerOfMSBuildProject = false;
            ProjectFile file = new ProjectFile("b.cs");
            project.Folders["Flows"].Files.Add(file);
            file.Content = "class B {}";
            // The added .cs file is expected to get the Compile type, and SaveAll must write its
            // Content into Flows/b.cs under the project folder.
            project.SaveAll();

            Assert.Equal(FileTypes.Compile, file.Type);
            Assert.Equal("class B {}", File.ReadAllText(Path.Combine(_folder, "Flows", "b.cs")));
        }

        [Fact]
        public void UnnamedFoldersGetUniqueNamesAndDuplicatesAreRefused()
        {
            SubProject project = LoadProject();
            project.IsOwnerOfMSBuildProject = false;
            ProjectFolder flows = project.Folders["Flows"];
            ProjectFolder first = new ProjectFolder();
            ProjectFolder second = new ProjectFolder();
            flows.Folders.Add(first);
            // Folders added without a name take the type name, with a counter from 1 appended when
            // that name is taken: ProjectFolder, then ProjectFolder1, placed under Flows.
            flows.Folders.Add(second);

            Assert.Equal("ProjectFolder", first.Name);
            Assert.Equal("ProjectFolder1", second.Name);
            Assert.Equal(Path.Combine(_folder, "Flows", "ProjectFolder1"), second.FolderPath);
            // The name check ignores case, so "flows" clashes with the existing "Flows" folder.
            Assert.Throws<DuplicateNameException>(() => project.Folders.Add(new ProjectFolder("flows")));
        }

        [Fact]
        public void ALocalAssemblyIsCopiedLocally()
        {
            // The test assembly's own file lies outside the global assembly cache. The reference
            // resolves from that path, takes the assembly's name and is marked to copy locally.
            AssemblyReference reference = new AssemblyReference(typeof(ProjectSystemTests).Assembly.Location);

            Assert.True(reference.Resolved);
            Assert.Equal("SourceCode.Framework.Tests", reference.Name);
            Assert.False(reference.GlobalAssemblyCache);
            Assert.True(reference.CopyLocal);
        }
    }
}
