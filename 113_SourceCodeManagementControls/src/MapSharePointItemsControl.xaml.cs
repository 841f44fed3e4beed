/*
 * Hosts the SharePoint item mapping view, using a MapSharePointItemsControlViewModel as its
 * DataContext. The view model is assigned through the internal ViewModel setter, and
 * ServiceProvider is read through from it.
 */
using System;
using System.Windows.Controls;
using SourceCode.Clients.Windows.Controls;
using SourceCode.ComponentModel;
using IServiceProvider = System.IServiceProvider;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interaction logic for MapSharePointItemsControl.xaml
    /// </summary>
    public partial class MapSharePointItemsControl : UserControl
    {
        #region Constructor
        public MapSharePointItemsControl()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Properties
        public MapSharePointItemsControlViewModel ViewModel
        {
            get
            {
                return (MapSharePointItemsControlViewModel)DataContext;
            }

            // Internal so only code in this assembly can replace the DataContext.
            internal set
            {
                this.DataContext = value;
            }
        }

        public IServiceProvider ServiceProvider
        {
            get
            {
                // Throws if DataContext has not been set, because the cast yields null and the
                // member access then fails.
                return ((MapSharePointItemsControlViewModel)DataContext).ServiceProvider;
            }
        }
        #endregion Properties
    }
}
