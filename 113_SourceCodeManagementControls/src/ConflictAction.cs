/*
 * Lists three ways to resolve a conflict with an existing item: create a new one, overwrite it or
 * add a new version, or use the existing one.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using ComponentModel = SourceCode.Management.Controls.ComponentModel;
using Design = System.ComponentModel.Design;
using Framework = SourceCode.Management.Controls.Framework;
using Model = SourceCode.ComponentModel;
using Services = SourceCode.ComponentModel.Services;
using Tree = SourceCode.Management.Controls.Tree;

namespace SourceCode.Management.Controls
{
    public enum ConflictAction
    {
        CreateNew,
        OverwriteOrNewVersion,
        UseExisting,
    }
}
