using System;
using System.Data;
using System.Reflection;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Classes
{
	[Serializable()] 
    public class ServiceObjectModelCollection : System.Collections.CollectionBase
    {
		#region Variables
		string[] _excludedParameters;
		#endregion

		#region Constructor
        public ServiceObjectModelCollection()
        {
        }
		#endregion

		#region GeneralMethods
		public virtual Type GetElementType()
		{
			return null;
		}
		#endregion

		#region DataTable
		/// <summary>
		/// This method fills the collection with one element per row of a DataTable, where the column names
		/// are exact the same as the property names of the element type.
		/// </summary>
		/// <param name="dt">DataTable whose rows become the elements of the collection</param>
		public void SetDataTable(DataTable dt){
			// The collection is emptied first, so the result holds exactly one element per row of
			// the given table.
			this.List.Clear();
			for(int i = 0; i<dt.Rows.Count; i++){
				DataRow loRow = dt.Rows[i] ;
				// GetElementType returns null in this base class, so only subclasses that override
				// it can be filled or turned into a table.
				object tmp=Activator.CreateInstance(this.GetElementType());
				PropertyInfo[] properties = this.GetElementType().GetProperties();
				for(int curProp=0; curProp<properties.Length; curProp++){
					object dataValue = null;
					try{
						// A property with no matching column throws here and is swallowed; that
						// property keeps the default value of the new element.
						dataValue = loRow[properties[curProp].Name];
					}catch{}
					if(dataValue != null){
						// DBNull is passed on as null, so element properties of a value type need
						// a non-null value in the row.
						tmp.GetType().InvokeMember(properties[curProp].Name, BindingFlags.SetProperty, null, tmp, new object[]{((dataValue is System.DBNull) ? null : dataValue)  });
					}
				}
				this.Add(tmp);
			}
		}

		/// <summary>
		/// This method returns a table with one row per element where the columns are the same as the element type's properties.
		/// </summary>
		/// <returns>DataTable with one row per element</returns>
		public DataTable GetDataTable(){
			// The table takes the collection's type name, while the columns come from the element
			// type's properties.
			DataTable aDataTable = new DataTable(this.GetType().Name);
			PropertyInfo[] properties = this.GetElementType().GetProperties();
			for(int i=0; i<properties.Length; i++){
				aDataTable.Columns.Add(properties[i].Name, properties[i].PropertyType);
			}
			for(int k=0; k<this.List.Count; k++){
				DataRow aRow = aDataTable.NewRow();
				object elementToGetValuesFrom=this.List[k];
				for(int curProp=0; curProp<properties.Length; curProp++){			
					// Each element is read through its own runtime type, so an element of another
					// type than GetElementType can fail if it lacks a property.
					object value = elementToGetValuesFrom.GetType().InvokeMember(properties[curProp].Name, BindingFlags.GetProperty, null, elementToGetValuesFrom, new object[]{});
					aRow[curProp] = value ?? DBNull.Value;
				}
				aDataTable.Rows.Add(aRow);
			}
			return aDataTable;
		}
		#endregion

		#region Collection
		/// <summary>
		/// Adds a item to the end of the collection.
		/// </summary>
		/// <param name="value">Item to be added.</param> 
		/// <returns>Index at which item got inserted.</returns>
		public int Add(object value)
		{
			// This writes straight to InnerList and so skips the CollectionBase OnInsert and
			// OnValidate hooks.
			return(InnerList.Add(value));
		}
 
		/// <summary>
		/// Inserts a item to the collection at a specified location.
		/// </summary>
		/// <param name="index">Location where the item should be insert at.</param>
		/// <param name="value">Item to insert.</param>
		public void Insert(int index,object value)
		{
			InnerList.Insert(index,value);
		}
 
		/// <summary>
		/// Returns an element of the collection.
		/// </summary>
		/// <param name="index">Index of the element.</param>
		/// <returns>The element's value.</returns> 
		public object GetAt(int index) 
		{
			return(InnerList[index]);
		}
 
		/// <summary>
		/// Stores a value in the collection at the given index.
		/// </summary>
		/// <param name="index">Index of the element.</param> 
		/// <param name="val">The value to store in the element.</param> 
		public void SetAt(int index,object val) 
		{
			InnerList[index] = val;
		}
			
		#endregion
		#region Excludings
		public void SetExcludedParams(string[] Excludes){
			_excludedParameters=Excludes;
		}
		public string[] GetExcludedParams(){
			return _excludedParameters;
		}
		#endregion
    }
}
