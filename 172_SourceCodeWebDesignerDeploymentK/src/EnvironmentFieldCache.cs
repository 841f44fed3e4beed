/*
 * Keeps default environment field objects fetched from an environment settings manager, so that
 * repeated lookups by field name or by type are answered from memory. The manager is resolved
 * lazily through the controller's service provider, by way of the base API provider service, and
 * is resolved again whenever none is held or the held one reports itself disposed. Both lookup
 * methods first scan one shared list of name, type and field tuples, then add each non-null result
 * from the manager to it. A field cached by either method can therefore be found later by the
 * other. Disposing releases the manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Shapes;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.WebDesigner.Deployment.K2Process.SmartFields;
using SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
    public class EnvironmentFieldCache : IDisposable
    {
        #region member variables

        ComponentController _controller;
        IEnvironmentSettingsManager _environmentSettingsManager;
        /// <summary>
        /// Each entry holds the returned field's own FieldName, its runtime type and the field
        /// itself; entries are added only by the two lookup methods and are never removed.
        /// </summary>
        internal List<Tuple<string, Type, EnvironmentField>> _environmentFields;
        bool _disposed;

        #endregion member variables

        #region Constructor
        /// <summary>
        /// This public constructor always throws, so a usable instance must be built through the
        /// internal constructor with a non-null controller.
        /// </summary>
        public EnvironmentFieldCache()
        {
            throw new NotImplementedException("Default Constructor for EnvironmentFieldCache should not be used");
        }
        internal EnvironmentFieldCache(ComponentController controller)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            _controller = controller;
            _environmentFields = new List<Tuple<string, Type, EnvironmentField>>();
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// When a new manager is resolved, a closed connection throws before the controller's
        /// environment is set or Refresh is called.
        /// </summary>
        private IEnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                if (_environmentSettingsManager == null || _environmentSettingsManager.Disposed)
                {
                    IServiceProvider tmpServiceTemplateProvider = (IServiceProvider)_controller.ServiceProvider.GetService(typeof(IProvideBaseAPI));
                    _environmentSettingsManager = ((IEnvironmentSettingsManager)(tmpServiceTemplateProvider.GetService(typeof(IEnvironmentSettingsManager))));
                    if (_environmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Closed)
                    {
                        throw new Exception(SmartFields.Resources.ManagerConnectionStateClosed);
                    }

                    // Only a null or empty environment is replaced with the manager's default; an
                    // environment the controller already has is kept.
                    if (string.IsNullOrEmpty(_controller.Environment))
                    {
                        _controller.Environment = _environmentSettingsManager.DefaultEnvironment;
                    }
                    _environmentSettingsManager.Refresh();
                }
                return _environmentSettingsManager;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Only a call with disposing true releases the manager and marks the cache disposed; any
        /// later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _environmentSettingsManager?.Dispose();   // dispose managed state (managed objects)
                    _disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Public Methods

        #region Private Methods

        internal EnvironmentField GetDefaultEnvironmentFieldObjectByName(string environmentFieldName)
        {
            foreach (var item in _environmentFields)
            {
                // Matching ignores case, so a request for "Foo" finds an entry cached under the
                // field name "FOO".
                if (item.Item1.Equals(environmentFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Item3;
                }
            }

            // On a miss, the manager is asked for the field in its own default environment, not
            // the controller's Environment.
            var environmentField = EnvironmentSettingsManager.GetDefaultEnvironmentFieldObjectByName(environmentFieldName, EnvironmentSettingsManager.DefaultEnvironment);

            // Null results are not cached, so a field the manager does not find is requested from
            // it again on every call.
            if (environmentField != null)
            {
                _environmentFields.Add(new Tuple<string, Type, EnvironmentField>(environmentField.FieldName, environmentField.GetType(), environmentField));
            }

            return environmentField;
        }

        internal EnvironmentField GetDefaultEnvironmentFieldObjectByType(Type environmentFieldType)
        {
            foreach (var item in _environmentFields)
            {
                // Equality is checked against the stored runtime type, so a request for a base
                // type does not match a cached instance of a derived type.
                if (item.Item2.Equals(environmentFieldType))
                {
                    return item.Item3;
                }
            }

            var environmentField = EnvironmentSettingsManager.GetDefaultEnvironmentFieldObjectByType(environmentFieldType, EnvironmentSettingsManager.DefaultEnvironment);
            if (environmentField != null)
            {
                _environmentFields.Add(new Tuple<string, Type, EnvironmentField>(environmentField.FieldName, environmentField.GetType(), environmentField));
            }

            return environmentField;
        }

        #endregion Private Methods
    }
}
