/*
 * Wraps the first service object of a service assembly and its first method, turning their
 * properties and parameters into lookup tables for one execution. Construction reads every object
 * property that the method lists as input or return, plus every method parameter, and files each
 * into three private managers: inputs by name, return properties by name with a column index, and
 * both kinds by their metadata service-property pairs. Callers read inputs through GetInputValue,
 * then build output rows in order: NewResultRow, one or more SetResultValue calls, then
 * AddResultRow. The result DataTable is created on first access, with one column per return
 * property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Helpers.Execute
{
    public class ExecuteHelper
    {
        private readonly InputManager _inputManager;
        private readonly ResultTableManager _resultTableManager;
        private readonly ServiceElementManager _serviceElementManager;
        private readonly ServiceObject _serviceObject;
        private readonly ValueConverter _valueConverter;

        public ExecuteHelper(ServiceAssemblyBase serviceAssemblyBase, ValueConverter valueConverter)
        {
            if (serviceAssemblyBase == null)
                throw new ArgumentNullException("serviceAssemblyBase");
            if (valueConverter == null)
                throw new ArgumentNullException("valueConverter");
            // Only the first service object is used; any later ones in the collection are never
            // read.
            _serviceObject = serviceAssemblyBase.Service.ServiceObjects[0];
            _valueConverter = valueConverter;
            _serviceElementManager = new ServiceElementManager();
            _inputManager = new InputManager();
            _resultTableManager = new ResultTableManager();
            // Initialize runs after the converter and all three managers are assigned, because it
            // passes the converter into every property wrapper and fills each manager.
            Initialize();
        }

        public IEnumerable<InputProperty> InputProperties
        {
            get { return _inputManager.InputProperties; }
        }

        public DataTable ResultTable
        {
            get { return _resultTableManager.ResultTable; }
        }

        public IEnumerable<ReturnProperty> ReturnProperties
        {
            get { return _resultTableManager.ReturnPropertyDictionary.Values; }
        }

        public string ServiceObjectName
        {
            get { return _serviceObject.Name; }
        }

        /// <summary>
        /// Appends the pending row array to the result table, matching values to columns by
        /// position. The array is not reset, so a following row starts from these values unless
        /// NewResultRow is called again.
        /// </summary>
        public void AddResultRow()
        {
            _resultTableManager.AddRow();
        }

        public bool ContainsInputProperty(string propertyName)
        {
            return _inputManager.Contains(propertyName);
        }

        public bool ContainsReturnProperty(string propertyName)
        {
            return _resultTableManager.Contains(propertyName);
        }

        public InputProperty GetInputPropertyOnInputName(string propertyName)
        {
            return _inputManager.GetInputPropertyOnInputName(propertyName);
        }

        public T GetInputValue<T>(string propertyName)
        {
            return _inputManager.GetInputValue<T>(propertyName);
        }

        /// <summary>
        /// Returns the inputs and return properties whose metadata holds the given key/value pair,
        /// filtered to T; for example, T = ReturnProperty drops the input properties from the same
        /// group. An unknown pair gives an empty sequence.
        /// </summary>
        public IEnumerable<T> GetPropertiesForServiceProperty<T>(object servicePropertyKey,
            object servicePropertyValue) where T : IProperty
        {
            return _serviceElementManager.GetPropertiesOnServiceProperty<T>(servicePropertyKey, servicePropertyValue);
        }

        public ReturnProperty GetReturnProperty(string propertyName)
        {
            return _resultTableManager.GetReturnProperty(propertyName);
        }

        /// <summary>
        /// Returns -1 for a name that is not a return property; otherwise returns the property's
        /// position in the method's return list.
        /// </summary>
        public int GetReturnPropertyColumnIndex(string propertyName)
        {
            return _resultTableManager.GetColumnIndex(propertyName);
        }

        /// <summary>
        /// Starts a fresh pending row with one null slot per return property; it must be called
        /// before any SetResultValue, since the setters write into this array.
        /// </summary>
        public void NewResultRow()
        {
            _resultTableManager.NewRow();
        }

        /// <summary>
        /// Stores the value without conversion; a name that is not a return property is ignored
        /// silently.
        /// </summary>
        public void SetResultValue<T>(string propertyName, T value)
        {
            _resultTableManager.SetValue(propertyName, value);
        }

        /// <summary>
        /// Unlike the name-based overload, this one first tries to convert the value to the return
        /// property's DataType. When conversion fails, including for a null value, the unconverted
        /// value is stored as is.
        /// </summary>
        public void SetResultValue(ReturnProperty returnProperty, object value)
        {
            if (returnProperty == null)
                return; //Invalid ReturnProperty; do not set result value.
            object convertedValue;
            if (_valueConverter.TryConvert(returnProperty, value, out convertedValue))
            {
                _resultTableManager.SetValue(returnProperty, convertedValue);
            }
            else
            {
                _resultTableManager.SetValue(returnProperty, value);
            }
        }

        /// <summary>
        /// A property can be both an input and a return, in which case it gets two wrappers, and
        /// both are registered in the service-element map. Method parameters are added as inputs
        /// after the properties. A parameter that shares a name with an input property makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private void Initialize()
        {
            Method serviceObjectMethod = _serviceObject.Methods[0];
            foreach (Property serviceObjectProperty in _serviceObject.Properties)
            {
                if (serviceObjectMethod.InputProperties.Contains(serviceObjectProperty.Name))
                {
                    // Creating the wrapper also formats the property's value in place through the
                    // converter.
                    var inputProperty = new InputProperty(serviceObjectProperty, _valueConverter);
                    _inputManager.AddInputProperty(serviceObjectProperty.Name, inputProperty);
                    _serviceElementManager.AddServiceElement(inputProperty, serviceObjectProperty.MetaData);
                }
                if (serviceObjectMethod.ReturnProperties.Contains(serviceObjectProperty.Name))
                {
                    // The index is the property's position in the method's return list; for
                    // example, a return list [Id, Name] gives Name index 1.
                    int index = serviceObjectMethod.ReturnProperties.IndexOf(serviceObjectProperty.Name);
                    var returnProperty = new ReturnProperty(serviceObjectProperty, _valueConverter) {Index = index};
                    _resultTableManager.AddReturnProperty(serviceObjectProperty.Name, returnProperty);
                    _serviceElementManager.AddServiceElement(returnProperty, serviceObjectProperty.MetaData);
                }
            }
            foreach (MethodParameter methodParameter in serviceObjectMethod.MethodParameters)
            {
                var inputProperty = new InputProperty(methodParameter, _valueConverter);
                _inputManager.AddInputProperty(methodParameter.Name, inputProperty);
                _serviceElementManager.AddServiceElement(inputProperty, methodParameter.MetaData);
            }
        }

        /// <summary>
        /// Maps input names to wrappers; lookups for unknown names return null or default(T) rather
        /// than throwing.
        /// </summary>
        private class InputManager
        {
            private readonly Dictionary<string, InputProperty> _inputManagerDictionary;

            internal InputManager()
            {
                _inputManagerDictionary = new Dictionary<string, InputProperty>();
            }

            internal IEnumerable<InputProperty> InputProperties
            {
                get { return _inputManagerDictionary.Values; }
            }

            internal void AddInputProperty(string name, InputProperty inputProperty)
            {
                _inputManagerDictionary.Add(name, inputProperty);
            }

            internal bool Contains(string propertyName)
            {
                return _inputManagerDictionary.ContainsKey(propertyName);
            }

            internal InputProperty GetInputPropertyOnInputName(string propertyName)
            {
                InputProperty result;
                return !_inputManagerDictionary.TryGetValue(propertyName, out result) ? null : result;
            }

            internal T GetInputValue<T>(string propertyName)
            {
                InputProperty inputProperty = GetInputPropertyOnInputName(propertyName);
                return inputProperty == null
                    ? default(T)
                    : inputProperty.GetConvertedValue<T>();
            }
        }

        /// <summary>
        /// Holds the return properties keyed by name and a single pending row array indexed by each
        /// property's Index; the same Index values set the column order of the table.
        /// </summary>
        private class ResultTableManager
        {
            private readonly Lazy<DataTable> _resultTable;
            private readonly Dictionary<string, ReturnProperty> _returnPropertyDictionary;
            private object[] _newRow;

            internal ResultTableManager()
            {
                _returnPropertyDictionary = new Dictionary<string, ReturnProperty>();
                // Lazy defers building columns until the table is first read, by which point
                // Initialize has registered all return properties; a property added later would
                // get no column.
                _resultTable = new Lazy<DataTable>(() => InitializeResultTable());
            }

            internal DataTable ResultTable
            {
                get { return _resultTable.Value; }
            }

            internal Dictionary<string, ReturnProperty> ReturnPropertyDictionary
            {
                get { return _returnPropertyDictionary; }
            }

            internal void AddReturnProperty(string name, ReturnProperty returnProperty)
            {
                _returnPropertyDictionary.Add(name, returnProperty);
            }

            internal void AddRow()
            {
                ResultTable.Rows.Add(_newRow);
            }

            internal bool Contains(string propertyName)
            {
                return _returnPropertyDictionary.ContainsKey(propertyName);
            }

            internal int GetColumnIndex(string propertyName)
            {
                ReturnProperty returnProperty = GetReturnProperty(propertyName);
                return returnProperty == null ? -1 : returnProperty.Index;
            }

            internal ReturnProperty GetReturnProperty(string propertyName)
            {
                ReturnProperty returnProperty;
                _returnPropertyDictionary.TryGetValue(propertyName, out returnProperty);
                return returnProperty;
            }

            internal void NewRow()
            {
                // The array length is the number of return properties, so every Index must be
                // below this count for SetValue to succeed; for example, three returns need
                // indices 0 to 2.
                _newRow = new object[_returnPropertyDictionary.Count];
            }

            internal void SetValue<T>(string propertyName, T value)
            {
                if (_returnPropertyDictionary.ContainsKey(propertyName))
                    _newRow[_returnPropertyDictionary[propertyName].Index] = value;
            }

            /// <summary>
            /// Expects a non-null property whose Index fits the pending row; ExecuteHelper drops
            /// null properties before calling.
            /// </summary>
            internal void SetValue(ReturnProperty returnProperty, object value)
            {
                _newRow[returnProperty.Index] = value;
            }

            private DataTable InitializeResultTable()
            {
                // The invariant locale keeps the table's culture-dependent behaviour independent
                // of the current culture. Columns are added in Index order so their positions line
                // up with the row slots filled by SetValue.
                var result = new DataTable {Locale = CultureInfo.InvariantCulture};
                foreach (KeyValuePair<string, ReturnProperty> keyValuePair in
                    _returnPropertyDictionary.OrderBy(i => i.Value.Index))
                    result.Columns.Add(keyValuePair.Key, keyValuePair.Value.DataType);
                return result;
            }
        }

        /// <summary>
        /// Groups properties under every (key, value) pair from their metadata's service
        /// properties. Tuple keys compare both parts by value, so a lookup with an equal key and
        /// value finds the group.
        /// </summary>
        private class ServiceElementManager
        {
            private readonly Dictionary<Tuple<object, object>, List<IProperty>> _serviceElementDictionary;

            internal ServiceElementManager()
            {
                _serviceElementDictionary = new Dictionary<Tuple<object, object>, List<IProperty>>();
            }

            internal void AddServiceElement(IProperty property, MetaData metadata)
            {
                foreach (DictionaryEntry dictionaryEntry in metadata.ServiceProperties)
                {
                    // Entries with a null key are skipped, so they can never be looked up.
                    if (dictionaryEntry.Key == null)
                        continue;
                    var key = new Tuple<object, object>(dictionaryEntry.Key, dictionaryEntry.Value);
                    List<IProperty> properties;
                    // On a miss, TryGetValue leaves properties null, which triggers creating and
                    // storing a new list.
                    _serviceElementDictionary.TryGetValue(key, out properties);
                    if (properties == null)
                    {
                        properties = new List<IProperty>();
                        _serviceElementDictionary.Add(key, properties);
                    }
                    properties.Add(property);
                }
            }

            internal IEnumerable<T> GetPropertiesOnServiceProperty<T>(object servicePropertyKey, object servicePropertyValue)
                where T : IProperty
            {
                var key = new Tuple<object, object>(servicePropertyKey, servicePropertyValue);
                List<IProperty> serviceElements;
                return _serviceElementDictionary.TryGetValue(key, out serviceElements)
                    ? serviceElements.OfType<T>()
                    : Enumerable.Empty<T>();
            }
        }
    }
}
