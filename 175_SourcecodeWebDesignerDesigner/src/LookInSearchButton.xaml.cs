/*
 * Provides a small button that picks which kind of principal (role, user or group) a search
 * targets and shows it as an icon. A host control registers itself through a SetParent overload
 * first. SetSearchOptions then stores the XML destination types, and when there is exactly one it
 * sets the icon and tells the host at once. A click, accepted only while the control is marked
 * expanded, shows the "DestType" elements as a dropdown in a popup. Choosing an item swaps the
 * icon and passes the packed choice to the host, and CancelDropdown shares the popup field to
 * close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.PeopleIcons;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class LookInSearchButton : UserControl, IDropdownParent
	{
		/// <summary>
		/// XML from SetSearchOptions: "DestType" elements become dropdown items, and an optional
		/// "AuthInit" element supplies child elements for a UserSearchControl host.
		/// </summary>
		IEnumerable<XElement> _destinationTypes;
		/// <summary>
		/// Held as Object so any of the five host types fits; only LookInControl,
		/// ActivityWhoControl and UserSearchControl are sent a search type below.
		/// </summary>
		Object _parent;
		/// <summary>
		/// Clicks are ignored until SetIsExpanded(true) is called.
		/// </summary>
		bool _isExpanded = false;
		/// <summary>
		/// Popup shown by the last click, or null once its Closed handler has run.
		/// </summary>
		Popup _popUp;

		public LookInSearchButton()
		{
			this.InitializeComponent();
			// The user icon is shown until the options choose another.
			UserControl userIcon16 = new UserIcon16();
			DropButton.Content = userIcon16;
		}

		public void SetSearchOptions(IEnumerable<XElement> destinationTypes)
		{
			_destinationTypes = destinationTypes;
			// Counts every element, not just "DestType": one "DestType" plus one "AuthInit" gives
			// 2, so nothing is preselected and the icon stays as it is.
			if (destinationTypes.Count() != 1)
				return;

			XElement firstElement = destinationTypes.First();
			// Single throws if the "Type" attribute is missing.
			string type = destinationTypes.First().Attributes().Single(tmp => tmp.Name == "Type").Value;
			// A type other than role, user or group leaves the current icon unchanged.
			switch (type.ToLower())
			{
				case "role":
					DropButton.Content = new RoleIcon16();
					break;
				case "user":
					DropButton.Content = new UserIcon16();
					break;
				case "group":
					DropButton.Content = new UserGroupIcon16();
					break;
			}

			// With no parent set yet none of these checks match and the host is not told, so
			// SetParent must be called before this.
			if (_parent is LookInControl)
				(_parent as LookInControl).SetSearchType(firstElement.Value, type, firstElement.Attributes().Single(tmp => tmp.Name == "Label").Value, firstElement.Attributes().Single(tmp => tmp.Name == "ExtraData").Value);
			else if (_parent is ActivityWhoControl)
				(_parent as ActivityWhoControl).SetSearchType(firstElement.Value, type, firstElement.Attributes().Single(tmp => tmp.Name == "Label").Value, firstElement.Attributes().Single(tmp => tmp.Name == "ExtraData").Value);
			else if (_parent is UserSearchControl)
			{
				// Children of the single "AuthInit" element, or null when there is none; Single
				// throws if there are several.
				IEnumerable<XElement> authInitializers = _destinationTypes.Count(tmp => tmp.Name.LocalName == "AuthInit") > 0 ? _destinationTypes.Single(tmp => tmp.Name.LocalName == "AuthInit").Elements() : null;
				(_parent as UserSearchControl).SetSearchType(firstElement.Value, type, firstElement.Attributes().Single(tmp => tmp.Name == "Label").Value, firstElement.Attributes().Single(tmp => tmp.Name == "ExtraData").Value, Boolean.Parse(firstElement.Attribute("UseDomain").Value), authInitializers);
			}
		}

		internal void SetParent(LookInControl lookInControl)
		{
			_parent = lookInControl;
		}

		internal void SetParent(ShareProcessControl lookInControl)
		{
			_parent = lookInControl;
		}

		internal void SetParent(ActivityWhoControl whoControl)
		{
			_parent = whoControl;
		}

		internal void SetParent(ClientPeopleControl clientPeopleControl)
		{
			_parent = clientPeopleControl;
		}

		internal void SetParent(UserSearchControl userSearchControl)
		{
			_parent = userSearchControl;
		}

		internal void SetIsExpanded(bool isExpanded)
		{
			_isExpanded = isExpanded;
		}

		private void DropButton_Click(object sender, RoutedEventArgs e)
		{
			// Acts only when the pointer is over the button and the control is marked expanded.
			if (((Button)sender).IsMouseOver == false || _isExpanded == false)
				return;

			DropDownListControl DropDownList = new DropDownListControl(true, this);
			// The width is also used in the popup offset below.
			DropDownList.Width = _parent is UserSearchControl ? 150 : 147;
			// Only "DestType" elements become items, and any "AuthInit" element is skipped.
			foreach (XElement destinationType in _destinationTypes.Where(tmp => tmp.Name.LocalName == "DestType"))
			{
				string type = destinationType.Attributes().Single(tmp => tmp.Name == "Type").Value;
				UserControl icon = null;
				switch (type.ToLower())
				{
					case "role":
						icon = new RoleIcon16();
						break;
					case "user":
						icon = new UserIcon16();
						break;
					case "group":
						icon = new UserGroupIcon16();
						break;
				}

				// The Tag packs type, label, value, extra data and UseDomain with commas, e.g.
				// "user,People,U,E,true", which the handler splits back at indexes 0 to 4, so no
				// field may contain a comma.
				DropDownList.AddItem(destinationType.Value, type + "," + destinationType.Attributes().Single(tmp => tmp.Name == "Label").Value + "," + destinationType.Value + "," + destinationType.Attributes().Single(tmp => tmp.Name == "ExtraData").Value + "," + destinationType.Attribute("UseDomain").Value, icon);
			}

			// The popup is kept so the handlers below and CancelDropdown can close it.
			_popUp = Page.MainPage.ShowPopup(DropDownList, this, false, PopupAnimations.Slide, new Point(0.0d, 0.0d), new Point(DropDownList.Width - base.Width, 2.0d), true);
			EventHandler itemSelectedDelegate = null;
			// Declared as null first so the anonymous method can refer to its own variable.
			itemSelectedDelegate = new EventHandler(
				delegate (object senderPopup, EventArgs eventargs)
				{
					if (_popUp != null)
					{
						_popUp.IsOpen = false;
						// Recovers the five fields packed into the Tag above.
						string[] values = (DropDownList.SelectedItem.Tag as string).Split(new char[] { ',' });
						UserControl icon = null;
						switch (values[0].ToLower())
						{
							case "role":
								icon = new RoleIcon16();
								break;
							case "user":
								icon = new UserIcon16();
								break;
							case "group":
								icon = new UserGroupIcon16();
								break;
						}
						// An unknown type leaves the icon null, so the button shows no content.
						DropButton.Content = icon;

						if (_parent is LookInControl)
							(_parent as LookInControl).SetSearchType(values[2], values[0], values[1], values[3]);
						else if (_parent is ActivityWhoControl)
							(_parent as ActivityWhoControl).SetSearchType(values[2], values[0], values[1], values[3]);
						else if (_parent is UserSearchControl)
						{
							// Same rule as in SetSearchOptions: the children of "AuthInit", or
							// null.
							IEnumerable<XElement> authInitializers = _destinationTypes.Count(tmp => tmp.Name.LocalName == "AuthInit") > 0 ? _destinationTypes.Single(tmp => tmp.Name.LocalName == "AuthInit").Elements() : null;
							(_parent as UserSearchControl).SetSearchType(values[2], values[0], values[1], values[3], Boolean.Parse(values[4]), authInitializers);
						}
					}
					itemSelectedDelegate = null;
				});
			DropDownList.ItemSelected += itemSelectedDelegate;

			EventHandler closingDelegate = null;
			// On close, detaches both handlers, disposes the list and clears the popup so the next
			// click starts fresh.
			closingDelegate = new EventHandler(
				delegate (object senderPopup, EventArgs eventargs)
				{
					if (_popUp != null)
						_popUp.Closed -= closingDelegate;

					DropDownList.ItemSelected -= itemSelectedDelegate;
					DropDownList.Dispose();
					DropDownList = null;
					_popUp = null;
					closingDelegate = null;
				});
			_popUp.Closed += closingDelegate;
		}

		#region IDropdownParent Members
		/// <summary>
		/// Called through IDropdownParent; does nothing when no popup is open.
		/// </summary>
		public void CancelDropdown()
		{
			if (_popUp != null)
				_popUp.IsOpen = false;
		}
		#endregion
	}
}
