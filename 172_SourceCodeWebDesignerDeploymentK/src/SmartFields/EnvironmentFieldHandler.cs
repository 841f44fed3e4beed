/*
 * Turns environment-field smart fields into ArtifactLibraryFieldPart objects taken from the
 * default environment, and turns such parts back into model fields. Deploy resolves the model's
 * reference to an environment field definition and marks that definition as referenced. It then
 * looks the field up by name in the default environment, through the IEnvironmentSettingsManager
 * service obtained from the controller. Static helpers expose the same lookup by name or by .NET
 * type, optionally wrapped in a K2Field, for callers without a handler instance. The reference is
 * kept on the shapes view under "environmentFieldReference" so that Load can restore it.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.EnvironmentSettings.Client;
using System;
using SourceCode.WebDesigner.Deployment.K2Process.Exceptions;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    public class EnvironmentFieldHandler : HandlerBase
    {
        #region Constructors

        public EnvironmentFieldHandler() : base()
        {
        }

        public EnvironmentFieldHandler(ComponentController controller)
        : base(controller)
        {

        }

        public EnvironmentFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }
        #endregion

        #region IModelDeployable Implementation

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            return (T)Deploy(Controller, modelObject as global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.EnvironmentField);
        }

        #endregion

        #region Extended Methods

        public object Deploy(ComponentController controller, global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.EnvironmentField modelEnvironmentField)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            else if (modelEnvironmentField == null)
            {
                throw new ArgumentNullException(nameof(modelEnvironmentField));
            }

            // An unresolved reference raises EnvironmentFieldException naming the model field's
            // title.
            var environmentField = controller.ResolveReference<global::SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.EnvironmentField>(modelEnvironmentField.environmentFieldReference);
            if (environmentField == null)
            {
                throw new EnvironmentFieldException(controller, modelEnvironmentField.title);
            }

            if (string.IsNullOrEmpty(environmentField.name))
            {
                // A definition without a name cannot be looked up by name, so it is rejected
                // before any service call.
                throw new ArgumentException(nameof(environmentField.name));
            }

            // Marks the resolved definition as used; this happens before the default-environment
            // lookup below.
            environmentField.hasReference = true;

            // The part comes from the default environment's field of the same name, not from the
            // resolved definition, so the deployed value follows whichever environment is the
            // default.
            var artifactLibraryFieldPart = GetDefaultEnvironmentFieldPartByName(Controller, environmentField.name);

            AddEnvironmentFieldViewData(artifactLibraryFieldPart, modelEnvironmentField);

            return artifactLibraryFieldPart;
        }

        /// <summary>
        /// Does nothing without a shapes view; otherwise it stores the reference on the view item
        /// that Load later reads.
        /// </summary>
        internal void AddEnvironmentFieldViewData(ArtifactLibraryFieldPart artifactLibraryFieldPart, global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.EnvironmentField modelEnvironmentField)
        {
            if (ShapesView != null)
            {
                ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("ArtifactLibraryFieldPart", artifactLibraryFieldPart, modelEnvironmentField.internalId);
                if (shapeViewItem != null)
                {
                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(new ShapeItemString("environmentFieldReference", modelEnvironmentField.environmentFieldReference));
                }
            }
        }

        /// <summary>
        /// Picks the default environment's field for a .NET type and wraps it as the only part of a
        /// new K2Field. When no field matches, EnvironmentFieldException carries the type's short
        /// name.
        /// </summary>
        public static K2Field GetDefaultEnvironmentFieldByTypeAsK2Field(ComponentController controller, Type type)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            else if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            IEnvironmentSettingsManager manager = GetEnvironmentSettingsManager(controller);

            var environmentField = manager.GetDefaultEnvironmentFieldObjectByType(type, manager.DefaultEnvironment);
            if (environmentField == null)
            {
                throw new EnvironmentFieldException(controller, type.Name);
            }

            var retVal = new K2Field();
            var part = new ArtifactLibraryFieldPart(environmentField);
            retVal.Parts.Add(part);

            return retVal;
        }

        /// <summary>
        /// A blank or whitespace-only name throws ArgumentNullException even when it is not null;
        /// the controller is passed on to the part lookup unchecked.
        /// </summary>
        public static K2Field GetDefaultEnvironmentFieldByNameAsK2Field(ComponentController controller, string environmentFieldName)
        {
            if (string.IsNullOrWhiteSpace(environmentFieldName))
            {
                throw new ArgumentNullException(nameof(environmentFieldName));
            }

            var retVal = new K2Field();
            var artifactLibraryFieldPart = GetDefaultEnvironmentFieldPartByName(controller, environmentFieldName);
            retVal.Parts.Add(artifactLibraryFieldPart);

            return retVal;
        }

        /// <summary>
        /// Shared by Deploy and the name-based K2Field helper. A name with no field in the default
        /// environment raises EnvironmentFieldException with that name.
        /// </summary>
        public static ArtifactLibraryFieldPart GetDefaultEnvironmentFieldPartByName(ComponentController controller, string environmentFieldName)
        {
            if (string.IsNullOrWhiteSpace(environmentFieldName))
            {
                throw new ArgumentNullException(nameof(environmentFieldName));
            }

            IEnvironmentSettingsManager manager = GetEnvironmentSettingsManager(controller);

            var environmentField = manager.GetDefaultEnvironmentFieldObjectByName(environmentFieldName, manager.DefaultEnvironment);
            if (environmentField == null)
            {
                throw new EnvironmentFieldException(controller, environmentFieldName);
            }

            return new ArtifactLibraryFieldPart(environmentField);
        }
        #endregion

        /// <summary>
        /// Returns an empty EnvironmentField rather than null when the object is not an
        /// ArtifactLibraryFieldPart or no ShapeViewItem is mapped, so non-null input always yields
        /// a model object.
        /// </summary>
        protected override object Load(PersistableObject persistableObject)
        {
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }

            var environmentField = new global::SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields.EnvironmentField();

            var artifactLibraryFieldPart = (persistableObject as ArtifactLibraryFieldPart);
            if (artifactLibraryFieldPart != null)
            {
                var viewItem = GetMappedViewItem<ShapeViewItem>();
               
                if (viewItem != null)
                {
                    environmentField.internalId = MappedViewItem.InternalId;

                    ShapeItemString tempValue = null;
                    if (viewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("environmentFieldReference", out tempValue))
                    {
                        environmentField.environmentFieldReference = tempValue.Value;
                    }

                    // The title comes from the part's field name, not from the view data.
                    environmentField.title = artifactLibraryFieldPart.FieldName;
                    return environmentField;
                }
            }

            return environmentField;
        }

        /// <summary>
        /// Gets the manager from the controller's service provider; the as cast gives null for any
        /// service that does not implement IEnvironmentSettingsManager.
        /// </summary>
        private static IEnvironmentSettingsManager GetEnvironmentSettingsManager(ComponentController controller)
        {
            return controller.ServiceProvider.GetService(typeof(IEnvironmentSettingsManager)) as IEnvironmentSettingsManager;
        }
    }
}
