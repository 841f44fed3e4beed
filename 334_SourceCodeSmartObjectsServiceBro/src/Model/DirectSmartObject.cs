/*
 * Wraps a stored SmartObject in copies of its properties and its list-type methods that can be
 * cloned and given values. DirectSmartObject.Load fills Properties from the SmartObject's
 * properties, and ListMethods from only those methods whose Type is MethodType.List.
 * MethodToExecute picks one of those methods by name, case-insensitively, for ExecuteMethod. A
 * method's ReturnProperties is available only after UpdateSmartObjectMethod has resolved names
 * against the parent's Properties. Clone copies the collections and their entries but keeps the
 * same SmartObject reference.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore.Model;

using System;
using System.Collections.Generic;

public class DirectListMethod : ICloneable
{
    public string Name { get; private set; }

    public DirectSmartPropertyCollection Parameters { get; } = new();

    public DirectSmartPropertyCollection ReturnProperties
    {
        get
        {
            // A null field means UpdateSmartObjectMethod has not yet run for this method, so the
            // getter throws instead of returning an empty list.
            if (_returnProperties == null)
                throw new Exception(
                    "Execute method UpdateSmartObjectMethod() before using ReturnProperties.  This is for efficiency that the InputProperties and ReturnProperties does not get extracted for all methods, but just when Aliasing, adding Property Values and Paging");
            return _returnProperties;
        }
    }

    private DirectSmartPropertyCollection _returnProperties;

    /// <summary>
    /// Set by UpdateSmartObjectMethod so that it runs only once. A later call with other names
    /// keeps the first list, and a clone of an updated method keeps it too.
    /// </summary>
    private bool _updated;

    public object Clone()
    {
        var clone = new DirectListMethod { Name = this.Name, _updated = this._updated };
        // Parameters is get-only and already created, so the clone is filled from a cloned
        // collection instead of being assigned one.
        clone.Parameters.AddRange((DirectSmartPropertyCollection)this.Parameters.Clone());
        if (this._returnProperties != null)
            clone._returnProperties = (DirectSmartPropertyCollection)this._returnProperties.Clone();
        return clone;
    }

    public void Load(SmartObjectMethod smartObjectMethod)
    {
        if (smartObjectMethod == null)
            return;
        this.Name = smartObjectMethod.Name;
        // Name is already set at this point, so a method without parameters still loads with its
        // name and an empty Parameters list.
        if (smartObjectMethod.Parameters == null)
            return;
        foreach (var parameter in smartObjectMethod.Parameters)
        {
            var directSmartProperty = new DirectSmartProperty();
            directSmartProperty.Name = parameter.Name;
            directSmartProperty.Type = parameter.Type;
            this.Parameters.Add(directSmartProperty);
        }
    }

    public void UpdateSmartObjectMethod(List<string> returnProperties, DirectSmartObject parentDirectSmartObject)
    {
        if (this._updated) return;

        this._returnProperties = new DirectSmartPropertyCollection();
        // Each name is looked up case-insensitively in the parent's Properties. The entries added
        // are the parent's own objects, so a Value set through them also shows in the parent.
        foreach (var name in returnProperties)
            this._returnProperties.Add(parentDirectSmartObject.Properties[name]);
        this._updated = true;
    }
}

public class DirectListMethodCollection : List<DirectListMethod>, ICloneable
{
    public DirectListMethod this[string name]
    {
        get
        {
            foreach (var listMethod in this)
                if (listMethod.Name.ToUpperInvariant() == name.ToUpperInvariant()) return listMethod;
            return null;
        }
    }

    public object Clone()
    {
        var result = new DirectListMethodCollection();
        foreach (var listMethod in this)
            result.Add((DirectListMethod)listMethod.Clone());
        return result;
    }

    internal void Load(System.Collections.Generic.IEnumerable<SmartObjectMethod> methods)
    {
        if (methods == null) return;
        foreach (var smartObjectMethod in methods)
        {
            // Methods of other types are skipped, so ExecuteMethod and the indexer can only ever
            // find list methods.
            if (smartObjectMethod.Type == MethodType.List)
            {
                var directListMethod = new DirectListMethod();
                directListMethod.Load(smartObjectMethod);
                this.Add(directListMethod);
            }
        }
    }
}

public class DirectSmartObject : ICloneable
{
    public string DefaultListMethod => this.SmartObject?.DefaultMethodList;

    /// <summary>
    /// Gives null when MethodToExecute names no list method.
    /// </summary>
    public DirectListMethod ExecuteMethod => this.ListMethods[this.MethodToExecute];

    public DirectSmartPropertyCollection ExecuteMethodInputProperties
    {
        get
        {
            // Each call builds a new list holding the object's properties followed by the method's
            // parameters. The entries are shared objects, not copies.
            var result = new DirectSmartPropertyCollection();
            result.AddRange(this.Properties.ToArray());
            result.AddRange(this.ExecuteMethod.Parameters.ToArray());
            return result;
        }
    }

    public bool Exists => !string.IsNullOrEmpty(this.Name);

    /// <summary>
    /// Guid.Empty and a Version of 0 stand for a SmartObject that was never loaded or has no name.
    /// </summary>
    public Guid Guid => this.Exists ? this.SmartObject.Guid : Guid.Empty;

    public DirectListMethodCollection ListMethods { get; private set; }

    public string MethodToExecute { get; set; }

    public string Name => this.SmartObject?.Name;

    public DirectSmartPropertyCollection Properties { get; private set; }

    public string ResultName { get; set; }

    public SmartObject SmartObject { get; private set; }

    public long Version => this.Exists ? this.SmartObject.Version : 0;

    public object Clone()
    {
        // MemberwiseClone already copies MethodToExecute and ResultName. Properties and
        // ListMethods are then replaced with clones so that edits to the copy do not reach this
        // object.
        var clobj = (DirectSmartObject)MemberwiseClone();
        clobj.SmartObject = this.SmartObject;
        if (this.Properties != null)
            clobj.Properties = (DirectSmartPropertyCollection)this.Properties.Clone();
        if (this.ListMethods != null)
            clobj.ListMethods = (DirectListMethodCollection)this.ListMethods.Clone();
        return clobj;
    }

    public void Load(SmartObject smartObject)
    {
        // A null argument leaves any earlier state as it is. Otherwise both collections are
        // rebuilt from scratch, not appended to.
        if (smartObject == null) return;
        this.SmartObject = smartObject;
        this.Properties = new DirectSmartPropertyCollection();
        this.Properties.Load(this.SmartObject?.Properties);
        this.ListMethods = new DirectListMethodCollection();
        this.ListMethods.Load(this.SmartObject?.Methods);
    }
}

public class DirectSmartProperty : ICloneable
{
    public string Name { get; internal set; }

    public SmartObjectDataType Type { get; internal set; }

    public string Value { get; set; }

    /// <summary>
    /// A shallow copy duplicates Name, Type and Value, which is all the state the class holds.
    /// </summary>
    public object Clone() => MemberwiseClone();

    internal void Load(SmartObjectProperty property)
    {
        if (property == null)
            return;

        this.Name = property.Name;
        this.Type = property.Type;
    }
}

public class DirectSmartPropertyCollection : List<DirectSmartProperty>, ICloneable
{
    public DirectSmartProperty this[string name]
    {
        get
        {
            // Uses the same invariant upper-case comparison as the method lookup, returning the
            // first match or null.
            foreach (var listMethod in this)
                if (listMethod.Name.ToUpperInvariant() == name.ToUpperInvariant()) return listMethod;
            return null;
        }
    }

    public object Clone()
    {
        var result = new DirectSmartPropertyCollection();
        foreach (var property in this)
            result.Add((DirectSmartProperty)property.Clone());
        return result;
    }

    public void Load(System.Collections.Generic.IEnumerable<SmartObjectProperty> properties)
    {
        if (properties == null)
            return;

        foreach (var property in properties)
        {
            var directSmartProperty = new DirectSmartProperty();
            directSmartProperty.Load(property);
            this.Add(directSmartProperty);
        }
    }
}
