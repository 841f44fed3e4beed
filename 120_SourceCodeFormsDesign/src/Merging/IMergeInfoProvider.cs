/*
 * Supplies views and forms by Guid and takes requests to merge a view or form.
 */
using System;
using SourceCode.Forms.Authoring;

namespace SourceCode.Forms.Design.Merging
{
    public interface IMergeInfoProvider
    {
        View GetView(Guid guid);
        Form GetForm(Guid guid);

        void MergeView(Guid guid);
        void MergeForm(Guid guid);
    }
}
