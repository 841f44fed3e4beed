/*
 * Holds query results as a flat grid of strings. Columns are named 'ResultName.Name' from a
 * SmartObject's Properties followed by its JoinedProperties, and each row is a string array in
 * that same column order. AddRow copies a SmartObject's current values into a new row. FindValue
 * and SetPropertyValue find a cell by row index and by matching a property's composed name against
 * the column names.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Client
{
	public class LightTable : IDisposable, BaseClasses.IDeepClone
	{
		/// <summary>
		/// Get / Set the columns of the table
		/// </summary>
		public string[] Columns
		{
			get { return _columnNames; }
			set { _columnNames = value; }
		}
		/// <summary>
		/// Get / Set the rows
		/// </summary>
		[Obsolete("This property is obsolete.  Using this property could result in decreased performance.", true)]
		public string[,] Rows
		{
			get
			{
				// This view is column-major, [column, row], so 3 columns and 2 rows give a 3 by 2
				// array, rebuilt from the row list on each get. It is marked obsolete as an error,
				// so code that uses it does not compile.
				string[,] retVal = new string[_columnNames.Length, _rows.Count];
				for (int r = 0; r < _rows.Count; r++)
				{
					for (int c = 0; c < _columnNames.Length; c++)
					{
						string[] row = _rows[r];
						retVal[c, r] = row[c];
					}
				}
				return retVal;
			}
			set
			{
				_rows = new List<string[]>();
				int columns = value.GetLength(0);
				int rows = value.GetLength(1);

				for (int r = 0; r < rows; r++)
				{
					string[] row = new string[columns];
					for(int c = 0; c < columns; c++)
					{
						row[c] = value[c, r];
					}
					_rows.Add(row);
				}
			}
		}

		#region Members
		private List<string[]> _rows;
		private string[] _columnNames;
		#endregion

		#region Constrcutors
		/// <summary>
		/// Creates the columns from the SmartObject's properties and joined properties
		/// </summary>
		internal LightTable(SmartObject smartObject)
		{
			int propertyCount = smartObject.Properties.Count;
			int joinedCount = smartObject.JoinedProperties.Count;
			int totalCount = propertyCount + joinedCount;

			this.Columns = new string[totalCount];
			
			for (int i = 0; i < propertyCount; i++)
			{
				SmartProperty sp = smartObject.Properties[i];
				// A property named Total with result name r1 becomes the column 'r1.Total'.
				Columns[i] = string.Format("{0}.{1}", sp.ResultName, sp.Name);
			}
			for (int i = propertyCount; i < totalCount; i++)
			{
				SmartProperty sp = smartObject.JoinedProperties[i-propertyCount];
				Columns[i] = string.Format("{0}.{1}", sp.ResultName, sp.Name);
			}
			_rows = new List<string[]>();
		}
		#endregion

		public void AddRow(SmartObject smartObject)
		{
			// A SmartObject with Index -1 is rejected before any value is read.
			if (smartObject.Index == -1)
				throw new Exception("No Index");

			int propertyCount = smartObject.Properties.Count;
			int joinedCount = smartObject.JoinedProperties.Count;
			int totalCount = propertyCount + joinedCount;

			// The row is sized by the table's columns and filled from Properties and then
			// JoinedProperties. The SmartObject must therefore have the property layout the table
			// was built from.
			string[] row = new string[_columnNames.Length];
			for (int i = 0; i < propertyCount; i++)
			{
				row[i] = smartObject.Properties[i].Value;
			}
			for (int i = propertyCount; i < totalCount; i++)
			{
				row[i] = smartObject.JoinedProperties[i - propertyCount].Value;
			}
			_rows.Add(row);
		}

		internal string FindValue(int index, SmartProperty smartProperty)
		{
			int colIndex = FindPropertyIndex(smartProperty);
			string[] row = _rows[index];
			return row[colIndex];
		}

		/// <summary>
		/// Scans the columns in order with case-sensitive string equality and returns -1 when none
		/// matches. FindValue and SetPropertyValue then fail on the array access with that index.
		/// </summary>
		internal int FindPropertyIndex(SmartProperty smartProperty)
		{
			for (int i = 0; i < Columns.Length; i++)
			{
				string s = Columns[i];
				if(s == string.Format("{0}.{1}", smartProperty.ResultName, smartProperty.Name))
				{
					return i;
				}
			}
			return -1;
		}
		internal void SetPropertyValue(int index, SmartProperty smartProperty, string value)
		{
			int colIndex = FindPropertyIndex(smartProperty);
			string[] row = _rows[index];
			row[colIndex] = value;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Only drops the references, so later calls on the table fail on the null fields.
			_rows = null;
			_columnNames = null;
		}

		#endregion

		#region IDeepClone Members

		public object DeepClone()
		{
			LightTable retVal = (LightTable)MemberwiseClone();
			retVal._columnNames = (string[])this.Columns.Clone();
			retVal._rows = new List<string[]>();
			// Each row array is copied, so SetPropertyValue on the clone leaves the original as it is.
			foreach (string[] row in _rows)
				retVal._rows.Add((string[])row.Clone());
			return retVal;
		}

		#endregion
	}
}
