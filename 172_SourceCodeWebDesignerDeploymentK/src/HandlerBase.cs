/*
 * Base for handlers that turn web designer model objects into authoring objects (Deploy) and
 * persisted authoring objects back into model objects (Load). A handler carries the
 * ComponentController, the process and shape views, and JSON settings. CreateAuthoringModel and
 * CreateModelObject ask the controller for the handler registered for a child object and pass
 * these along, so nested conversions share one set of views. Load<T> records the shape view item
 * mapped to the object before the subclass's Load override runs. DeployWithErrorContext wraps
 * Deploy so that failures get error location context, with a session flag guarding how errors are
 * passed on.
 */
using System;
using System.Globalization;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Deployment.K2Process.ErrorLocation;
using SourceCode.WebDesigner.Deployment.K2Process.Exceptions;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    public abstract class HandlerBase : IViewContext, IDeploy, ILoad
    {
        /// <summary>
        /// Origin, in designer coordinates, where the Start activity lands; SetLocation places
        /// other activities relative to it.
        /// </summary>
        static private int startDefaultX = 38;
        static private int startDefaultY = 38;

        public JsonSerializerSettings JsonSerializerSettings { get; }
        public ComponentController Controller { get; set; }
        public ProcessView ProcessView { get; set; }
        public ShapesView ShapesView { get; set; }
        /// <summary>
        /// Stays 1 unless a ShapesView is supplied, in which case it takes that view's Version.
        /// </summary>
        public int LoadedDesignerVersion { get; private set; } = 1;
        public bool ShapeViewLoaded { get; private set; }

        private ShapeItemBase _mappedViewItem { get; set; }
        public ShapeItemBase MappedViewItem
        {
            get { return _mappedViewItem; }
        }


        public HandlerBase()
        {

        }

        public HandlerBase(ComponentController controller)
        {
            this.Controller = controller;
            // Settings come from the global serializer settings with a converter added for variant
            // dictionary collections; only the constructors taking a controller set them.
            this.JsonSerializerSettings = GlobalJsonSerializerSettings.GetJsonSerializerSettings();
            this.JsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
        }

        public HandlerBase(ComponentController controller, ShapesView shapesView, ProcessView processView) : this(controller)
        {
            this.ShapesView = shapesView;
            this.ProcessView = processView;
            if (this.ShapesView != null)
            {
                this.LoadedDesignerVersion = this.ShapesView.Version;
                this.ShapeViewLoaded = true;
            }
        }

        public T DeployWithErrorContext<T>(object modelObject)
        {
            try
            {
                return Deploy<T>(modelObject);
            }
            catch (EnvironmentFieldException ex)
            {
                // The first EnvironmentFieldException sets the session flag BlockNewExceptions to
                // true, adding the key if it is absent.
                if (!Controller.SessionVariables.ContainsKey("BlockNewExceptions") || !Controller.SessionVariable<bool>("BlockNewExceptions"))
                {
                    if (!Controller.SessionVariables.ContainsKey("BlockNewExceptions"))
                    {
                        Controller.SessionVariables.Add("BlockNewExceptions", true);
                    }
                    else
                    {
                        Controller.SessionVariables["BlockNewExceptions"] = true;
                    }
                }
                // The rethrow is a plain Exception, so an outer DeployWithErrorContext catches it
                // in the general clause, sees the flag and rethrows it as is. For example, when a
                // child handler fails inside a parent's CreateAuthoringModel, the parent passes
                // the error on without adding another location.
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // While the flag is true, any error is passed on unchanged; nothing in this class
                // clears the flag.
                if (Controller.SessionVariables.ContainsKey("BlockNewExceptions") && Controller.SessionVariable<bool>("BlockNewExceptions"))
                {
                    throw ex;
                }
                // Otherwise the helper attaches the failing model object's location to the error;
                // the return below is reached only if the helper returns.
                ErrorLocationHelper.ThrowErrorLocationException(modelObject, ex, Controller);
            }
            return default(T);
        }

        /// <summary>
        /// Subclasses override this to do the actual deployment; the base returns default(T).
        /// </summary>
        public virtual T Deploy<T>(object modelObject)
        {
            return default(T);
        }

        public virtual T Load<T>(PersistableObject persistableObject)
        {
            // The mapped item is reset and looked up again before the override runs, so Load
            // overrides see the item for this object, not one left from a previous call.
            this._mappedViewItem = null;
            _mappedViewItem = GetMappedShapedViewItem(persistableObject);
            // The override's result is cast to T, so an incompatible type throws
            // InvalidCastException.
            return (T)Load(persistableObject);
        }

        public string LoadJsonString(PersistableObject persistableObject)
        {
            // Calls the protected Load directly, so MappedViewItem is not refreshed for this
            // object. A null result yields an empty string rather than JSON text.
            var returnObject = Load(persistableObject);
            if (returnObject != null)
            {
                return JsonConvert.SerializeObject(returnObject, JsonSerializerSettings);
            }
            return string.Empty;
        }
        
        public void SetLocation(ArtefactNodeUI ui, Activity activity)
        {
            if (this.ProcessView != null)
            {

                // The activity named "Start" in the same process is the reference point; without a
                // ProcessView the ui coordinates are left untouched.
                ProcessViewActivityLayoutData startLocation = this.ProcessView.ActivityLayoutData(activity.Process.Activities["Start"]);
                ProcessViewActivityLayoutData newLocation = this.ProcessView.ActivityLayoutData(activity);

                // Offsets from Start are scaled by 1.2 and added to the 38,38 origin: Start at
                // (100,50) and the activity at (300,150) give 38 + 240 = 278 and 38 + 120 = 158,
                // and Start itself lands at (38,38).
                var tempX = double.Parse((newLocation.Location.X - startLocation.Location.X).ToString()) * 1.2;
                var tempY = double.Parse((newLocation.Location.Y - startLocation.Location.Y).ToString()) * 1.2;

                ui.x = Convert.ToInt32(startDefaultX + tempX);
                ui.y = Convert.ToInt32(startDefaultY + tempY);
            }
        }
        public T CreateAuthoringModel<T>(Component component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            // The controller and both views are handed to the lookup, so the deployer it finds
            // works on the same views; failures go through that deployer's DeployWithErrorContext.
            var deployer = Controller.GetExporter<IDeploy>(component, new object[] { Controller, ShapesView, ProcessView });
            if (deployer != null)
            {
                return deployer.DeployWithErrorContext<T>(component);
            }
            // Having no registered deployer for the component's type is an error rather than a
            // default result.
            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.type_to_deploy_not_registered, component.GetType()));
        }

        public T CreateModelObject<T>(PersistableObject persistableObject, ShapesView view, ProcessView processView = null)
        {
            // Same lookup for loading, but the caller chooses the shapes view, and processView
            // defaults to null.
            var ILoad = Controller.GetImporter<ILoad>(persistableObject, new object[] { Controller, view, processView });
            if (ILoad != null)
            {
                return ILoad.Load<T>(persistableObject);
            }
            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resource.type_to_load_not_registered, persistableObject.GetType()));
        }

        /// <summary>
        /// The view item that Load mapped for the object being loaded, as T; null when none was
        /// mapped or it is not a T.
        /// </summary>
        internal T GetMappedViewItem<T>() where T : ShapeItemBase
        {
            return MappedViewItem as T;
        }

        /// <summary>
        /// Throws on a null object, and returns null when there is no ShapesView or no item mapped
        /// to the object.
        /// </summary>
        protected ShapeItemBase GetMappedShapedViewItem(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException("persistableObject");
            }
            if (this.ShapesView != null)
            {
                var item = ShapesView.ItemData.GetViewItem<ShapeItemBase>(persistableObject);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        protected virtual object Load(PersistableObject persistableObject)
        {
            return null;
        }
    }
}
