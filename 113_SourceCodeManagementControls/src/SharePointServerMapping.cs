namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Maps a server named in the package to a server of the target environment.
    /// </summary>
    public class SharePointServerMapping : SharePointItemMapping
    {
        private SharePointServerInfo _target;

        public SharePointServerMapping(SharePointServerInfo source)
        {
            this.Source = source;
        }

        public SharePointServerInfo Source { get; private set; }

        public SharePointServerInfo Target
        {
            get { return _target; }
            set
            {
                _target = value;
                Status = value == null ? SharePointItemMappingStatus.ActionRequired : SharePointItemMappingStatus.OK;
                NotifyPropertyChanged("Target");
            }
        }
    }
}
