using System;
using System.Linq;
using System.Collections.Specialized;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Contains the list of Project reference available
	/// </summary>
	internal class ProjectCollection : ReferenceItemCollection
	{
		private IProject _currentProject;
		ProjectReferenceCollection _projectReferences;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="currentProject"></param>
		/// <param name="projectReferences"></param>
		public ProjectCollection(IProject currentProject, ProjectReferenceCollection projectReferences)
			: base()
		{
			_currentProject = currentProject;
			_projectReferences = projectReferences;
		}

		/// <summary>
		/// Populates the project item collection based on the item added to the
		/// solution
		/// </summary>
		public override void PopulateList()
		{
			//Clean up items
			this.Items.Clear();
            // Reset is raised first so bound views drop the old items before each Add event.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

			if (_currentProject != null)
			{ 
				//Get the "global" IProjectManager service instance to access the projects in the solution
				IProjectManager projectMgr = _currentProject.GetService(typeof(IProjectManager)) as IProjectManager;
                if (projectMgr != null)
				{ 
					//Get all the environment projects from IProjectManager
					EnvironmentProject[] projects = projectMgr.GetEnvironmentProjects();

					//Convert them to a ProjectItem
					foreach (EnvironmentProject project in projects)
					{
						// Projects that are already referenced, matched by name, are left out of
						// the list of choices.
						if (!_projectReferences.Contains(project.Name))
						{
							ReferenceItem reference = new ReferenceItem();
							reference.Location = project.FullFileName;
							// Project references are always offered with CopyLocal set.
							reference.CopyLocal = true;
							reference.Name = project.Name;
							reference.ReferenceGuid = project.ProjectGuid;
							reference.Runtime = RuntimeTypes.Project;
							
							//Add the project item to list of available project
							Items.Add(reference);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, reference));
						}
					}
				}
			}
		}
	}
}
