/*
 * Fetches the designer's shape definitions from the "config"/"shapes" route on the injected
 * designer client. The provider disposes that client through the standard dispose pattern.
 */
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using System;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class ShapesDataProvider : IShapesDataProvider
    {
        private readonly IDesignerClient designerClient;

        private const string ID = "config";
        private const string CLASS_ID = "shapes";

        public ShapesDataProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public string GetShapes(string host)
        {
            IFrameworkMethodInfo info = new FrameworkMethodInfo()
            {
                Host = host,
                Id = ID,
                ClassId = CLASS_ID,
                Method = "GetShapes"
            };

            var result = this.designerClient.ExecuteFrameworkMethod(info) as string;
            return result;
        }

        /// <summary>
        /// GC.SuppressFinalize runs after disposing, so a finalizer added by a subclass would not
        /// run again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The null-conditional call lets a provider built with a null client be disposed
            // without error.
            this.designerClient?.Dispose();
        }
    }
}
