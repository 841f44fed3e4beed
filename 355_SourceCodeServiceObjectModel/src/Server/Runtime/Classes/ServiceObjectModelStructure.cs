using System;
using System.Data;
using System.Reflection;


namespace SourceCode.ServiceObjectModel.Server.Runtime.Classes
{
	[Serializable()] 
	public class ServiceObjectModelStructure
    {
		#region Variables
		string[] _excludedParameters;
		#endregion

		#region Constructor
        public ServiceObjectModelStructure()
        {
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

		#region DataTable
		/// <summary>
		/// This method sets all properties of this object by the row of a DataTable, where the column names
		/// are exact the same as the property names.
		/// </summary>
		/// <param name="dt">DataTable with just one row or you don't need to look what exactly gets set</param>
		public void SetDataTable(DataTable dt){
			// Every row is applied in turn, so with several rows the last row's values are the
			// ones left on the object.
			for(int i = 0; i<dt.Rows.Count; i++){
				DataRow loRow = dt.Rows[i] ;
				PropertyInfo[] properties = this.GetType().GetProperties();
				for(int curProp=0; curProp<properties.Length; curProp++){
					object dataValue = null;
					try{
						// A property with no matching column throws here and is skipped, so only
						// the columns present in the row are set.
						dataValue = loRow[properties[curProp].Name];
					}catch{}
					if( (dataValue != null) && (this.GetType().GetMember(properties[curProp].Name) != null)){
						// DBNull becomes null before the setter runs, so value-type properties
						// with a DBNull column will fail in the setter.
						this.GetType().InvokeMember(properties[curProp].Name, BindingFlags.SetProperty, null, this, new object[]{((dataValue is System.DBNull) ? null : dataValue)  });
					}
				}
			}
		}

		/// <summary>
		/// This method returns a table with exact one row where the columns are the same as this object's properties.
		/// </summary>
		/// <returns>DataTable with exact one row</returns>
		public DataTable GetDataTable(){
			// The table is named after the runtime type, so a subclass gets its own table name and
			// its own set of columns.
			DataTable aDataTable = new DataTable(this.GetType().Name);
			PropertyInfo[] properties = this.GetType().GetProperties();
			for(int i=0; i<properties.Length; i++){
				aDataTable.Columns.Add(properties[i].Name, properties[i].PropertyType);
			}
			DataRow aRow = aDataTable.NewRow();
			for(int curProp=0; curProp<properties.Length; curProp++){			
				object value = this.GetType().InvokeMember(properties[curProp].Name, BindingFlags.GetProperty, null, this, new object[]{});
				// Values are written by column position, which works because the columns were
				// added in the same property order just above.
				aRow[curProp] = value ?? DBNull.Value;
			}
			aDataTable.Rows.Add(aRow);
			return aDataTable;
		}
		#endregion
    }
}
