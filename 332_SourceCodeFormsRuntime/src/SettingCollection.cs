/*
 * Groups settings under a setting type, a context identifier and an optional user name, and
 * archives them as a header followed by the settings.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <exclude />
    internal sealed class SettingCollection : Collection<Setting>
    {
        internal SettingCollection(SettingType settingType, Guid context)
        {
            SettingType = settingType;
            Context     = context;
        }

        internal String UserName
        {
            get;
            set;
        }

        internal Guid Context
        {
            get;
            set;
        }

        internal SettingType SettingType
        {
            get;
            set;
        }

        /// <summary>
        /// Writes user name, setting type as Int32, context, the count, and then each setting in
        /// order; an archive reader must follow the same order.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ax.AddString(UserName);
            ax.AddInt32((Int32)SettingType);
            ax.AddGuid(Context);
            ax.AddInt32(Count);
            foreach (Setting setting in this)
            {
                setting.Save(ax);
            }
        }
    }
}
