/*
 * Holds a named property with a display name, a type string and a SmartObject SoType, and a list
 * of such properties. The list can be indexed by position or by name, ignoring case.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using HSObjects = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SDK = SourceCode.SmartObjects.Services.ServiceSDK;
using HSTypes = SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class WorkflowProperty
	{
        #region Members
        private String _name;
        private String _displayName;
        private String _type;
        private HSTypes.SoType _soType;
        #endregion

        /// <summary>
        /// Leaves every member at its default until the properties are set.
        /// </summary>
        public WorkflowProperty() 
        {
        }
        public WorkflowProperty(string displayName, string name, string type, HSTypes.SoType soType)
		{
			_name = name;
			_displayName = displayName;
			_type = type;
			_soType = soType;
		}

        public HSTypes.SoType SOType
        {
            get { return _soType; }
            set { _soType = value; }
        }

        public String Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public String DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

	}

    public class WorkflowProperties : CollectionBase
    {
        #region Methods
        public WorkflowProperties()
        {
        }

        public void Add(WorkflowProperty item)
        {
            this.InnerList.Add(item);
        }
        
        public void Remove(WorkflowProperty item)
        {
            this.InnerList.Remove(item);
        }

        public WorkflowProperty this[int i]
        {
            get { return (WorkflowProperty)this.InnerList[i]; }
            set { this.InnerList[i] = value; }
        }
        #endregion

        /// <summary>
        /// Compares names by lowercasing both sides, so "OrderID" matches "orderid". The getter
        /// returns the first match and throws when none exists.
        /// </summary>
        public WorkflowProperty this[String name]
        {
            get
            {
                foreach (WorkflowProperty prop in this)
                {
                    if (prop.Name.ToLower() == name.ToLower()) return prop;
                }
                throw new Exception("WorkflowProperty '" + name + "' not found.");
            }
            // Replaces the first matching entry in place; an unknown name throws rather than
            // adding a new entry.
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    if (((WorkflowProperty)this.InnerList[i]).Name.ToLower() == name.ToLower())
                    {
                        this.InnerList[i] = value;
                        return;
                    }
                }
                throw new Exception("WorkflowProperty '" + name + "' not found.");
            }
        }
    }
}
