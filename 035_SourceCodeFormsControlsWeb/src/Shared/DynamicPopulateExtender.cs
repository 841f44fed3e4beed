namespace SourceCode.Forms.Controls.Web.Shared
{
    /// <summary>
    /// Fills its target with the content a page or web service method returns; the method is
    /// named by <see cref="ServicePath"/> and <see cref="ServiceMethod"/>, as its designer's
    /// page method signature says.
    /// </summary>
    public class DynamicPopulateExtender : ExtenderControlBase
    {
        [ExtenderControlProperty]
        [ClientPropertyName("servicePath")]
        public string ServicePath
        {
            get { return GetPropertyValue<string>("ServicePath", string.Empty); }
            set { SetPropertyValue<string>("ServicePath", value); }
        }

        [ExtenderControlProperty]
        [ClientPropertyName("serviceMethod")]
        public string ServiceMethod
        {
            get { return GetPropertyValue<string>("ServiceMethod", string.Empty); }
            set { SetPropertyValue<string>("ServiceMethod", value); }
        }
    }
}
