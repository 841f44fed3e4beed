using SourceCode.MelneLin.Common;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using SourceCode.MelneLin.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SourceCode.MelneLin
{
	/// <summary>
	/// Uses Panel2 of the given split container as a closable guide pane, so guide visibility is
	/// the inverse of Panel2Collapsed.
	/// </summary>
	public class K2GuidePanel : IGuidePanel
	{
		#region Defintions
		private KryptonSplitContainer _kryptonSplitContainer;
		private KryptonHeaderGroup _kryptonHeaderGroup;
		private ButtonSpecHeaderGroup _buttonSpecHeaderGroup;
		#endregion

		public K2GuidePanel(K2ApplicationManager ApplicationManager, KryptonSplitContainer KryptonSplitContainer)
		{
			_kryptonSplitContainer = KryptonSplitContainer;

			_kryptonHeaderGroup = new KryptonHeaderGroup();
			_kryptonHeaderGroup.HeaderStylePrimary = HeaderStyle.Secondary;
			_kryptonHeaderGroup.Dock = DockStyle.Fill;
			_kryptonSplitContainer.Panel2.Controls.Add(_kryptonHeaderGroup);

			_buttonSpecHeaderGroup = new ButtonSpecHeaderGroup();
			_buttonSpecHeaderGroup.Click += new System.EventHandler(ButtonSpecHeaderGroup_Click);
			_buttonSpecHeaderGroup.Image = Resource2.Image_CloseCross_16x16;
			_kryptonHeaderGroup.ButtonSpecs.Add(_buttonSpecHeaderGroup);
		}

		#region Properties
		public KryptonHeaderGroup KryptonHeaderGroup
		{ 
			get { return _kryptonHeaderGroup; }
			set { _kryptonHeaderGroup = value; }
		}

		public ButtonSpecHeaderGroup ButtonSpecHeaderGroup
		{
			get { return _buttonSpecHeaderGroup; }
			set { _buttonSpecHeaderGroup = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the guide panel is visible.
		/// </summary>
		public bool Visable
		{
			get { return !_kryptonSplitContainer.Panel2Collapsed; }
			set { _kryptonSplitContainer.Panel2Collapsed = !value; }
		}

		/// <summary>
		/// Gets or sets the width of the guide panel pane
		/// </summary>
		public int Width
		{
			get { return _kryptonSplitContainer.Panel1.Width + _kryptonSplitContainer.Panel2.Width - _kryptonSplitContainer.SplitterDistance; }
			set
			{
				// A width of -1 collapses Panel1 instead, so the guide pane fills the whole
				// container.
				if (value == -1)
				{
					_kryptonSplitContainer.Panel1Collapsed = true;
					return;
				}

				_kryptonSplitContainer.Panel1Collapsed = false;
				// SplitterDistance is measured from the left, so the guide width is taken off the
				// total. Example: panels 700 + 300 = 1000 and value 250 give a distance of 750.
				_kryptonSplitContainer.SplitterDistance = _kryptonSplitContainer.Panel1.Width + _kryptonSplitContainer.Panel2.Width - value;
			}
		}

		/// <summary>
		/// Gets or sets the width percentage of the guide panel pane 
		/// </summary>
		public int WidthPercentage
		{
			get { return 100 - (int)System.Math.Round(_kryptonSplitContainer.SplitterDistance * 100.0 / (_kryptonSplitContainer.Panel1.Width + _kryptonSplitContainer.Panel2.Width)); }
			set 
			{
				// A value of 100 means the guide takes all the space, so Panel1 is collapsed
				// rather than given a zero distance.
				if (value == 100)
				{
					_kryptonSplitContainer.Panel1Collapsed = true;
					return;
				}

				_kryptonSplitContainer.Panel1Collapsed = false;
				_kryptonSplitContainer.SplitterDistance = Size(value); 
			}
		}

		/// <summary>
		/// calculates the absolute width from the width percentage 
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		private int Size(int size)
		{
			//Works out the reverse of the percentage (ie: 30% = 70%)
			size = 100 - size;

			//Works out the decpent factor
			float d = _kryptonSplitContainer.Panel1.Width + _kryptonSplitContainer.Panel2.Width;
			// Example: 30 percent on a 1000 px total turns size into 70 and x into 0.7, giving
			// 700, which leaves 300 px for the guide.
			float x = (float)size / 100;

			//Returns the absolute width of the control (40, 20%)
			return (int)(d * x);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Closing only collapses the pane. The header group stays in Panel2, so setting Visable to
		/// true shows it again unchanged.
		/// </summary>
		private void ButtonSpecHeaderGroup_Click(object sender, System.EventArgs e)
		{
			this.Visable = false;
		}
		#endregion
	}
}
