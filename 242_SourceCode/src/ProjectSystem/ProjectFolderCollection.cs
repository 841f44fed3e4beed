/*
 * Holds the child folders of a project or folder and guards the rule that sibling names are
 * unique. Add and Insert first let the parent assign a generated name to an unnamed folder, then
 * reject a name that already exists before passing the item to the base collection. Name matching
 * here uses ordinal, case-insensitive comparison, and membership is decided by name rather than by
 * object identity. The explicit interface members cast IProjectFolder to ProjectFolder, so any
 * other implementation causes an InvalidCastException.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.IO;

namespace SourceCode.ProjectSystem
{
    /// <summary>
    /// Collection of project folders.
    /// </summary >
    public class ProjectFolderCollection : PersistableObjectCollectionBase<PersistableContainerObject, ProjectFolder>, IProjectFolderCollection
    {
        internal ProjectFolderCollection(PersistableContainerObject parent)
            : base(parent)
        {
        }

        public override bool Contains(ProjectFolder item)
        {
            // Matches by name, so a different folder object with the same name is reported as
            // contained.
            return base.Contains(item.Name);
        }

        public override void Remove(ProjectFolder item)
        {
            base.Remove(item);
        }

        public override int Add(ProjectFolder item)
        {
            // Only a folder or a project parent can generate a name; for any other parent an
            // unnamed folder stays null and skips the duplicate check below.
            if (Parent is ProjectFolder)
            {
                ((ProjectFolder)Parent).EnsureName(item);
            }
            else if (Parent is Project)
            {
                ((BuildProject)((Project)Parent)).EnsureName(item);
            }

            // E.g. with "Docs" already present, adding a folder named "DOCS" throws
            // DuplicateNameException, because GetItemIndexByName ignores case.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new SourceCode.Framework.DuplicateNameException(SourceCode.Framework.Resources.ErrorDuplicateNameExists);
            }
            return base.Add(item);
        }

        /// <summary>
        /// Joins the parent's path with the folder name, e.g. "C:\P" and "Docs" give "C:\P\Docs".
        /// When the parent is of no listed type, the empty starting path makes Path.Combine return
        /// just "Docs", and a null parent path also returns the name alone.
        /// </summary>
        private string GetFolderPath(IProjectFolder folder)
        {
            string folderPath = String.Empty;
            if (Parent is IProject)
            {
                folderPath = ((IProject)Parent).FolderPath;
            }
            else if (Parent is ISubProject)
            {
                folderPath = ((ISubProject)Parent).FolderPath;
            }
            else if (Parent is IProjectFolder)
            {
                folderPath = ((IProjectFolder)Parent).FolderPath;
            }

            if (folderPath == null)
            {
                return folder.Name;
            }
            return Path.Combine(folderPath, folder.Name);
        }

        public override void Insert(int index, ProjectFolder item)
        {
            // Follows the same name-then-duplicate sequence as Add, so inserting at a position
            // enforces the same rules.
            if (Parent is ProjectFolder)
            {
                ((ProjectFolder)Parent).EnsureName(item);
            }
            else if (Parent is Project)
            {
                ((BuildProject)((Project)Parent)).EnsureName(item);
            }
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new SourceCode.Framework.DuplicateNameException(SourceCode.Framework.Resources.ErrorDuplicateNameExists);
            }
            GetFolderPath(item);
            base.Insert(index, item);
        }


        /// <summary>
        /// Linear scan of the stored folders using ordinal, case-insensitive matching; returns the
        /// first matching index, or -1 when no folder has that name.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (String.Compare(((ProjectFolder)InnerList[i]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        #region IProjectFolderCollection Members

        /// <summary>
        /// The interface members forward to the typed overloads, so they apply the same naming and
        /// duplicate rules.
        /// </summary>
        int IProjectFolderCollection.Add(IProjectFolder item)
        {
            return Add((ProjectFolder)item);
        }

        void IProjectFolderCollection.Remove(IProjectFolder item)
        {
            Remove((ProjectFolder)item);
        }

        IProjectFolder IProjectFolderCollection.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        IProjectFolder IProjectFolderCollection.this[string name]
        {
            get
            {
                return this[name];
            }
        }

        bool IProjectFolderCollection.Contains(IProjectFolder item)
        {
            return Contains((ProjectFolder)item);
        }

        #endregion
    }
}
