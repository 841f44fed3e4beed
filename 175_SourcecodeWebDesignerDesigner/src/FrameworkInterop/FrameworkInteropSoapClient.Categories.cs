/*
 * Runs GetCategories and AddCategory as event-based calls through ClientBase.InvokeAsync. Each
 * Async method creates its begin, end and completion delegates on first use, reuses them
 * afterwards, and passes its arguments as an object array. The begin delegate unpacks that array
 * into a request. The end delegate reduces the response to its result string in a one-element
 * array. The completion callback raises the operation's Completed event with that array.
 */
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop {
    
    
    /// <summary>
    /// The operations whose client members the proxy lacked, written the way the proxy writes the
    /// others.
    /// </summary>
    public partial class FrameworkInteropSoapClient {
        
        /// <summary>
        /// Runs with the completion state the base posts, and does nothing if no handler is
        /// attached.
        /// </summary>
        private void OnGetCategoriesCompleted(object state) {
            if ((this.GetCategoriesCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCategoriesCompleted(this, new GetCategoriesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetCategoriesAsync(string ConnectionString) {
            this.GetCategoriesAsync(ConnectionString, null);
        }

        public void GetCategoriesAsync(string ConnectionString, object userState) {
            // Each delegate field is filled once and then reused, so repeated calls allocate no
            // new delegates.
            if ((this.onBeginGetCategoriesDelegate == null)) {
                this.onBeginGetCategoriesDelegate = new BeginOperationDelegate(this.OnBeginGetCategories);
            }
            if ((this.onEndGetCategoriesDelegate == null)) {
                this.onEndGetCategoriesDelegate = new EndOperationDelegate(this.OnEndGetCategories);
            }
            if ((this.onGetCategoriesCompletedDelegate == null)) {
                this.onGetCategoriesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCategoriesCompleted);
            }
            // The one-element array carries ConnectionString as inValues[0] for the begin
            // delegate.
            base.InvokeAsync(this.onBeginGetCategoriesDelegate, new object[] {
                        ConnectionString}, this.onEndGetCategoriesDelegate, this.onGetCategoriesCompletedDelegate, userState);
        }

        System.IAsyncResult FrameworkInteropSoap.BeginAddCategory(AddCategoryRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddCategory(request, callback, asyncState);
        }

        /// <summary>
        /// Builds the request through its empty constructor, assigns Body afterwards, and then
        /// calls the explicit interface member so the call reaches base.Channel.
        /// </summary>
        private System.IAsyncResult BeginAddCategory(string connectionString, int parentCategoryId, string name, string description, System.AsyncCallback callback, object asyncState) {
            AddCategoryRequest inValue = new AddCategoryRequest();
            inValue.Body = new AddCategoryRequestBody(connectionString, parentCategoryId, name, description);
            return ((FrameworkInteropSoap)(this)).BeginAddCategory(inValue, callback, asyncState);
        }

        AddCategoryResponse FrameworkInteropSoap.EndAddCategory(System.IAsyncResult result) {
            return base.Channel.EndAddCategory(result);
        }

        /// <summary>
        /// Reduces the response message to the string the completed event reports.
        /// </summary>
        private string EndAddCategory(System.IAsyncResult result) {
            AddCategoryResponse retVal = ((FrameworkInteropSoap)(this)).EndAddCategory(result);
            return retVal.Body.AddCategoryResult;
        }

        private System.IAsyncResult OnBeginAddCategory(object[] inValues, System.AsyncCallback callback, object asyncState) {
            // Index positions and casts must follow the order of the array built in
            // AddCategoryAsync: connection string, parent id, name, description.
            return this.BeginAddCategory(((string)(inValues[0])), ((int)(inValues[1])), ((string)(inValues[2])), ((string)(inValues[3])), callback, asyncState);
        }

        /// <summary>
        /// Wraps the string in a one-element array because the base passes results on as an object
        /// array.
        /// </summary>
        private object[] OnEndAddCategory(System.IAsyncResult result) {
            string retVal = this.EndAddCategory(result);
            return new object[] {
                    retVal};
        }

        /// <summary>
        /// Same pattern as OnGetCategoriesCompleted; Results holds the string from OnEndAddCategory
        /// at index 0.
        /// </summary>
        private void OnAddCategoryCompleted(object state) {
            if ((this.AddCategoryCompleted != null)) {
                System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<FrameworkInteropSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.AddCategoryCompleted(this, new AddCategoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void AddCategoryAsync(string connectionString, int parentCategoryId, string name, string description) {
            this.AddCategoryAsync(connectionString, parentCategoryId, name, description, null);
        }

        public void AddCategoryAsync(string connectionString, int parentCategoryId, string name, string description, object userState) {
            if ((this.onBeginAddCategoryDelegate == null)) {
                this.onBeginAddCategoryDelegate = new BeginOperationDelegate(this.OnBeginAddCategory);
            }
            if ((this.onEndAddCategoryDelegate == null)) {
                this.onEndAddCategoryDelegate = new EndOperationDelegate(this.OnEndAddCategory);
            }
            if ((this.onAddCategoryCompletedDelegate == null)) {
                this.onAddCategoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddCategoryCompleted);
            }
            // parentCategoryId is boxed into the array and unboxed by the int cast in
            // OnBeginAddCategory, so its type must stay int on both sides.
            base.InvokeAsync(this.onBeginAddCategoryDelegate, new object[] {
                        connectionString,
                        parentCategoryId,
                        name,
                        description}, this.onEndAddCategoryDelegate, this.onAddCategoryCompletedDelegate, userState);
        }
    }
}
