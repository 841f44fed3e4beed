/*
 * Models one process instance: its name, folder, version, folio, originator, dates, status, stored
 * running duration, and its data items. FullName and NameAndFolio build display strings from Name,
 * Folder and Folio. Refresh asks each Data item to load its icon, and should run after the items'
 * DataType is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace SourceCode.Viewflow.Controls
{
    public class Process
    {
        public Process()
        {
            // Data is created once, and its private setter keeps the same collection for the life
            // of the object.
            this.Data = new ObservableCollection<Data>();
        }

        public void Refresh()
        {
            foreach (Data data in this.Data)
            {
                data.SetImage();
            }
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string Folio
        {
            get;
            set;
        }

        /// <summary>
        /// The folio that is viewed on the workspace.
        /// </summary>
        public string FullName
        {
            get
            {
                var folio = this.Name;

                if (!string.IsNullOrEmpty(this.Folder))
                {
                    // Folder "Sales", Name "Order" and Folio "F1" give "Sales\Order (F1)". With no
                    // folder and no folio the result is just "Order". Empty strings are treated
                    // like null.
                    folio = this.Folder + "\\" + this.Name;
                }

                if (!string.IsNullOrEmpty(this.Folio))
                {
                    folio += " (" + this.Folio + ")";
                }
                return folio;
            }
        }

        public string NameAndFolio
        {
            get
            {
                var folio = this.Name;

                // Works like FullName but leaves out the folder: Name "Order" with Folio "F1"
                // gives "Order (F1)".
                if (!string.IsNullOrEmpty(this.Folio))
                {
                    folio += " (" + this.Folio + ")";
                }
                return folio;
            }
        }

        public string Folder
        {
            get;
            set;
        }

        public string Originator
        {
            get;
            set;
        }

        public string ShortOriginator
        {
            get
            {
                return Regex.Replace(Originator, @"(.*\\)(.*)", "$2");
            }
        }

        public TimeSpan ExpectedDuration
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }
        
        /// <summary>
        /// Unlike the RunningTime of activities, this is a stored value and is not computed from
        /// the dates.
        /// </summary>
        public TimeSpan RunningDuration
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public ObservableCollection<Data> Data
        {
            get;
            private set;
        }

        public bool? HasData
        {
            get;
            set;
        }

        public string K2Server
        {
            get;
            set;
        }
    }
}
