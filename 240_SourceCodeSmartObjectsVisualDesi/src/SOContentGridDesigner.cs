/*
 * Acts as the designer surface for a SmartObjectGridView: a Grid split into two equal star rows,
 * with the properties section above the methods section. Initialize takes the component, builds
 * the rows once and creates each section once. The other methods then size, tick or collapse those
 * sections, so they expect Initialize to have run. The IDesignerFilter members empty the property
 * and event lists after filtering, so the designer exposes none. MinMaxProperty and MinMaxMethod
 * maximize one section by collapsing the other and zeroing its row, and ChangeSize reapplies that
 * state after a resize.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Framework;
using System.CodeDom.Compiler;
using System.Collections;

namespace SourceCode.SmartObjects.VisualDesigners
{
    public class SOContentGridDesigner : Grid, IDesigner, IDisposable, IDesignerFilter
    {
        private MethodsSection _methodsSection;
        private PropertiesSection _propertiesSection;
        private SmartObjectGridView _SOGridView;
        private bool _isAdvanced;
        private bool _isDisposed;
        #region Properties and Fields
        public MethodsSection MethodsSection
        {
            get { return _methodsSection; }
        }
        public PropertiesSection PropertiesSection
        {
            get { return _propertiesSection; }
        }
        public bool IsAdvanced
        {
            get { return _isAdvanced; }
            set { _isAdvanced = value; }
        }

        #endregion

        #region IDesigner Members

        /// <summary>
        /// Returns the grid view passed to Initialize, or null if that component was not a
        /// SmartObjectGridView or Initialize has not run.
        /// </summary>
        public IComponent Component
        {
            get { return _SOGridView; }

        }

        public void DoDefaultAction()
        {

        }

        /// <summary>
        /// Rows and columns are added only when the grid has none, and each section only when its
        /// field is null, so a repeated call does not duplicate layout or children. Both rows get a
        /// 0.5 star height, which splits the space evenly.
        /// </summary>
        public void Initialize(IComponent component)
        {
            _SOGridView = component as SmartObjectGridView;
          
            if (this.ColumnDefinitions.Count == 0)
            {
                this.ColumnDefinitions.Add(new ColumnDefinition());
            }
            if (this.RowDefinitions.Count == 0)
            {
                this.RowDefinitions.Add(new RowDefinition());
                this.RowDefinitions.Add(new RowDefinition());
                this.RowDefinitions[0].Height = new GridLength(0.5, GridUnitType.Star);
                this.RowDefinitions[1].Height = new GridLength(0.5, GridUnitType.Star);

            }
            #region Property Section
            if (_propertiesSection == null)
            {
                _propertiesSection = new PropertiesSection();
                _propertiesSection.Initialize(_SOGridView);
                _propertiesSection.Margin = new System.Windows.Thickness(0, 10, 0, (2));
                this.Children.Add(_propertiesSection);
                Grid.SetRow(_propertiesSection, 0);
            }

            #endregion
            #region Method Section
            if (_methodsSection == null)
            {
                _methodsSection = new MethodsSection();
                _methodsSection.Margin = new System.Windows.Thickness(0, 10, 0, (10));
                _methodsSection.Initialize(_SOGridView);
                this.Children.Add(_methodsSection);
                Grid.SetRow(_methodsSection, 1);
            }
            #endregion
        }

        /// <summary>
        /// Returns a new empty collection on each call, so the designer offers no verbs.
        /// </summary>
        DesignerVerbCollection IDesigner.Verbs
        {
            get { return new DesignerVerbCollection(); }
        }

        #endregion
        #region IDesignerFilter Members

        void IDesignerFilter.PostFilterAttributes(IDictionary attributes)
        {

        }

        void IDesignerFilter.PostFilterEvents(IDictionary events)
        {
            events.Clear();
        }

        void IDesignerFilter.PostFilterProperties(IDictionary properties)
        {
            properties.Clear();
        }

        void IDesignerFilter.PreFilterAttributes(IDictionary attributes)
        {

        }

        void IDesignerFilter.PreFilterEvents(IDictionary events)
        {

        }

        void IDesignerFilter.PreFilterProperties(IDictionary properties)
        {

        }

        #endregion


        #region Methods
        /// <summary>
        /// Ticks the properties SmartBox box and the methods default box; this has the same effect
        /// as SetExtendibleSettings(true).
        /// </summary>
        internal void SetNewSOSettings()
        {
            _propertiesSection.IsSmartBoxTick = true;
            _methodsSection.DefaultTick = true;
            
        }
        internal void SetWidth(double width)
        {
            this.Width = width;            
            _propertiesSection.SetWidth(width);
            _methodsSection.SetWidth(width);
            
        }        
        /// <summary>
        /// Mirrors the flag onto both section ticks.
        /// </summary>
        internal void SetExtendibleSettings(bool isExtendible)
        {
            if (isExtendible)
            {
                _propertiesSection.IsSmartBoxTick = true;
                _methodsSection.DefaultTick = true;
            }
            else
            {
                _propertiesSection.IsSmartBoxTick = false;
                _methodsSection.DefaultTick = false;
            }

        }
        /// <summary>
        /// Fits both sections to the grid with 10 units less width and different height margins:
        /// with Height 600, the properties section gets 600/2-30 = 270 and the methods section
        /// 600/2-40 = 260. A maximized section is then maximized again at the new height, with
        /// properties checked first. Only the properties section is null-checked, since both are
        /// created in Initialize.
        /// </summary>
        internal void ChangeSize()
        {
            if (_propertiesSection != null)
            {
                _propertiesSection.SetWidth(this.Width - 10);
                _propertiesSection.SetHeight(this.Height / 2 - 30);
                _methodsSection.SetWidth(this.Width - 10);
                _methodsSection.SetHeight(this.Height / 2 - 40);
                if (_propertiesSection.IsMax)
                {
                    this.MinMaxProperty(true);
                }
                else if (_methodsSection.IsMax)
                {
                    this.MinMaxMethod(true);
                }
            }
        }
        /// <summary>
        /// Maximizing hides the methods section, gives properties Height-40 (560 for Height 600)
        /// and zeroes row 1. Restoring brings row 1 back to 0.5 star and properties to Height/2-30,
        /// matching ChangeSize.
        /// </summary>
        internal void MinMaxProperty(bool makeMaximum)
        {

            double height = this.Height;            

            if (makeMaximum)
            {
                _methodsSection.Visibility = Visibility.Collapsed;
                _propertiesSection.SetHeight(height - 40);                
                this.RowDefinitions[1].Height = new GridLength(0);
            }
            else
            {
                _methodsSection.Visibility = Visibility.Visible;
                double mHeight = height / 2;
                _propertiesSection.SetHeight(mHeight - 30);
                this.RowDefinitions[1].Height = new GridLength(0.5, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Mirror of MinMaxProperty with the roles swapped; the methods section gets Height-40 when
        /// maximized and Height/2-40 when restored, which is 260 for Height 600.
        /// </summary>
        internal void MinMaxMethod(bool makeMaximum)
        {

            double height = this.Height;                         
            if (makeMaximum)
            {
                _propertiesSection.Visibility = Visibility.Collapsed;
                _methodsSection.SetHeight(height - 40);                
                this.RowDefinitions[0].Height = new GridLength(0);
            }
            else
            {
                _propertiesSection.Visibility = Visibility.Visible;
                double mHeight = height / 2;
                _methodsSection.SetHeight(mHeight - 40);
                this.RowDefinitions[0].Height = new GridLength(0.5, GridUnitType.Star);
            }
        }
        #endregion


        #region Dispose

        ~SOContentGridDesigner()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// A second call returns at once; SuppressFinalize stops the finalizer from running
        /// Dispose(false) afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes both sections only on an explicit Dispose, while the references are cleared on
        /// both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_methodsSection != null)
                {
                    _methodsSection.Dispose();
                }
                if (_propertiesSection != null)
                {
                    _propertiesSection.Dispose();
                }
            }
            _SOGridView = null;
            _methodsSection = null;
            _propertiesSection = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
