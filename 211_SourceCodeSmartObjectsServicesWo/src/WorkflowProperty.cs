/*
 * Describes a workflow property by name, display name, type text and SmartObject type.
 * WorkflowProperties keeps such descriptions in order and looks them up by position or by name,
 * ignoring case.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Reflection.Emit;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class WorkflowProperty
    {
        private string _name;
        private string _displayName;
        private string _type;
        private ServiceSDK.Types.SoType _soType;

        public WorkflowProperty()
        {
        }

        /// <summary>
        /// The display name comes first and the name second, the reverse of the order the fields
        /// are declared in.
        /// </summary>
        public WorkflowProperty(string displayName, string name, string type, ServiceSDK.Types.SoType soType)
        {
            _name = name;
            _displayName = displayName;
            _type = type;
            _soType = soType;
        }

        public ServiceSDK.Types.SoType SOType
        {
            get { return _soType; }
            set { _soType = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    public class WorkflowProperties : System.Collections.CollectionBase
    {
        public WorkflowProperties()
        {
        }

        public void Add(WorkflowProperty item)
        {
            // Duplicates are accepted, and the name indexer then reaches only the first of them.
            InnerList.Add(item);
        }

        public void Remove(WorkflowProperty item)
        {
            InnerList.Remove(item);
        }

        public WorkflowProperty this[int i]
        {
            get { return (WorkflowProperty)InnerList[i]; }
            set { InnerList[i] = value; }
        }

        /// <summary>
        /// Both sides are lowercased before comparing, so "Folio" finds an item named "folio". The
        /// first match wins, and a miss throws a plain Exception instead of returning null.
        /// </summary>
        public WorkflowProperty this[string name]
        {
            get
            {
                foreach (WorkflowProperty item in this)
                {
                    if (item.Name.ToLower() == name.ToLower())
                    {
                        return item;
                    }
                }
                throw new Exception("WorkflowProperty '" + name + "' not found.");
            }
            // Replaces the first item whose name matches, in place, keeping its position. It never
            // appends, so a name with no match throws.
            set
            {
                for (int intCount = 0; intCount < this.Count; intCount++)
                {
                    if (((WorkflowProperty)InnerList[intCount]).Name.ToLower() == name.ToLower())
                    {
                        InnerList[intCount] = value;
                        return;
                    }
                }
                throw new Exception("WorkflowProperty '" + name + "' not found.");
            }
        }
    }
}
