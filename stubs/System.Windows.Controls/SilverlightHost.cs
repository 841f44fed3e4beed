// Stand-in (see the project file): Silverlight's plug-in host of an application, reached through
// Application.Host. Its content is the application's main window: full screen maximizes it
// without a frame.
namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        private readonly Application _application;

        public SilverlightHost(Application application)
        {
            _application = application;
            Content = new Content(application);
        }

        public Content Content { get; private set; }
    }
}
