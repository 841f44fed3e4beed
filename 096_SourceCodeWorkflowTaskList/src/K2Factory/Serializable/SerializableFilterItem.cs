/*
 * One saved filter: a name, a flag marking it as the default, and the criteria it applies. A
 * filter list holds and disposes these items, and disposing an item disposes its criteria and
 * drops the reference.
 */
using System;

namespace SourceCode.Workflow.TaskList.K2Factory.Serializable
{
	[Serializable()]
	public class SerializableFilterItem : IDisposable
	{
		private SerializableFilterCriteria filterCriteria;
		private bool defaultFilter;
		private bool disposed = false;

		#region Constructors

		/// <summary>
		/// Passes false, so the criteria are left alone during finalization.
		/// </summary>
		~SerializableFilterItem()
		{
			Dispose(false);
		}

		public SerializableFilterItem()
		{
		}

		/// <summary>
		/// The criteria object is stored by reference, so disposing this item disposes the caller's
		/// criteria object.
		/// </summary>
		public SerializableFilterItem(SerializableFilterCriteria pFilterCriteria, string pFilterName, bool pDefaultFilter)
		{
            this.filterCriteria = pFilterCriteria;
			this.filterName = pFilterName;
			this.defaultFilter = pDefaultFilter;
		}

		#endregion

		#region Properties

        public SerializableFilterCriteria FilterCriteria
        {
            get
            {
                return this.filterCriteria;
            }

            set
            {
                this.filterCriteria = value;
            }
        }     
    
		/// <summary>
		/// Starts as the empty string, so an item built with the parameterless constructor has a
		/// non-null name.
		/// </summary>
		private string filterName = "";
		public string FilterName
		{
			get
			{
				return this.filterName;
			}
			set
			{
				this.filterName = value;
			}
		}

		public bool DefaultFilter
		{
			get
			{
				return this.defaultFilter;
			}
			set
			{
				this.defaultFilter = value;
			}
		}

		#endregion
		    
        public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			// Set after cleanup, so repeated calls do nothing.
			this.disposed = true;
		}

		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing && this.filterCriteria != null)
				{
                    this.filterCriteria.Dispose();
                    this.filterCriteria = null;
				}
			}
		}
	}
}
