// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Unlike SharePoint's View class, this stub has no Update or DeleteObject method.
    /// </summary>
    public class View : ClientObject
    {
        public View(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }

        public Guid Id => GetProperty<Guid>(nameof(Id));
        public string Title => GetProperty<string>(nameof(Title));
        public ViewFieldCollection ViewFields => GetChild<ViewFieldCollection>(nameof(ViewFields));
        public string ViewQuery { get { return GetProperty<string>(nameof(ViewQuery)); } set { SetProperty(nameof(ViewQuery), value); } }
        public uint RowLimit { get { return GetProperty<uint>(nameof(RowLimit)); } set { SetProperty(nameof(RowLimit), value); } }
        public bool Paged { get { return GetProperty<bool>(nameof(Paged)); } set { SetProperty(nameof(Paged), value); } }
    }
}
