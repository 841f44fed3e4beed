/*
 * Restores a resizable form's size from a data store on its first layout and saves the size when
 * it closes. AttachTo hooks only Sizable and SizableToolWindow forms. The first Layout event
 * unhooks itself and keys storage by the MD5 hash of the form's name. A top-level form gets its
 * stored size, or 820x614 by default, clamped to the working area, and is saved on closing. An
 * owned form copies its owner's size and location and is never saved. UISizeHandlerAttribute
 * delegates run around resizing and saving, and UIResizeOverrideAttribute can block resizing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.SnapIns.K2Management
{
	public class UISizeRecallService : IUISizeRecallService, IServiceProvider
	{
		private IServiceProvider serviceProvider;
		private string uniqueFormId;
		private bool sizeRecallFinished;

		public UISizeRecallService(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
		}
		/// <summary>
		/// Returns the provider itself when it already is the store, otherwise asks it for the
		/// store. It is null when no provider was given, and callers cast the result to
		/// IDataStoreService.
		/// </summary>
		private IServiceProvider ServiceProvider
		{
			get
			{
				if (serviceProvider == null)
				{
					return null;
				}
				else if (serviceProvider is IDataStoreService)
				{
					return serviceProvider;
				}
				else
				{
					return serviceProvider.GetRequiredService<IDataStoreService>();
				}
			}
		}

		private void SaveFormLayout(object sender, FormClosingEventArgs e)
		{
			Form form = (Form)sender;
			// The handlers run before and after saving even when resizing is disallowed; only the
			// store write is skipped.
			ExecuteUISizeHandler(form, UISizeHandlerAttribute.UIResizeEventTypes.PreSizeSave);
			if (CanResize(form))
			{
				var formSize = form.Size;
				(ServiceProvider as IDataStoreService).SetValue(uniqueFormId, formSize);
			}
			ExecuteUISizeHandler(form, UISizeHandlerAttribute.UIResizeEventTypes.PostSizeSave);
		}

		private void LoadFormLayout(object sender, LayoutEventArgs e)
		{
			if (!sizeRecallFinished)
			{
				if (serviceProvider == null)
				{
					// Without a provider there is no store to recall from or save to.
					((Form)sender).Layout -= LoadFormLayout;
					sizeRecallFinished = true;
					return;
				}

				Form form = (Form)sender;
				ExecuteUISizeHandler(form, UISizeHandlerAttribute.UIResizeEventTypes.PreResize);
				// Unhooked first so that the size change below does not re-enter this handler.
				// Layout stays suspended until ResumeLayout(true) applies the change at once.
				form.Layout -= LoadFormLayout;
				form.SuspendLayout();
				if (form.Owner == null)
				{
					uniqueFormId = form.Name.GetMD5Hash();
					var formSize = GetSizeFromStore();

					// The store returns Size.Empty when it has no entry, so a form's first opening
					// gets 820x614.
					if (formSize == Size.Empty)
					{
						formSize = new Size(820, 614);
					}

					// Check that it's not too large.
					if (formSize.Width > SystemInformation.WorkingArea.Size.Width)
					{
						// For example, a stored 1920x1200 on a 1366x728 working area becomes
						// 1366x728.
						formSize.Width = SystemInformation.WorkingArea.Size.Width;
					}
					if (formSize.Height > SystemInformation.WorkingArea.Size.Height)
					{
						formSize.Height = SystemInformation.WorkingArea.Size.Height;
					}

					if (CanResize(form))
					{
						form.Size = formSize;
					}

					// Only top-level forms save on closing; owned forms mirror their owner and
					// write nothing.
					form.FormClosing += SaveFormLayout;
				}
				else
				{
					uniqueFormId = form.Owner.Name.GetMD5Hash();
					if (CanResize(form))
					{
						form.Size = form.Owner.Size;
					}
					if (CanReposition(form))
					{
						form.Location = form.Owner.Location;
					}
				}
				form.ResumeLayout(true);
				if (form.Owner == null && CanReposition(form))
				{
					form.StartPosition = FormStartPosition.CenterScreen;
				}
				sizeRecallFinished = true;
			}
		}

		private void PerformPostResize(object sender, EventArgs e)
		{
			Form form = (Form)sender;
			ExecuteUISizeHandler(form, UISizeHandlerAttribute.UIResizeEventTypes.PostResize);
			// The post-resize handler runs once, on the first activation, and then unhooks itself.
			form.Activated -= PerformPostResize;
		}

		private bool CanResize(Form form)
		{
			var attribute = form.GetAttribute<UIResizeOverrideAttribute>(true, true);
			// A form without the attribute may be resized.
			return (attribute == null || attribute.AllowResize);
		}

		private bool CanReposition(Form form)
		{
			var attribute = form.GetAttribute<UIResizeOverrideAttribute>(true, true);
			return (attribute == null || attribute.AllowResize);
		}

		private Size GetSizeFromStore()
		{
			// Reading the store also marks the recall as done.
			sizeRecallFinished = true;
			object value = (ServiceProvider as IDataStoreService).GetValue(uniqueFormId);
			if (value == null)
			{
				return Size.Empty;
			}

			return (Size)value;
		}

		private void ExecuteUISizeHandler(Form form, UISizeHandlerAttribute.UIResizeEventTypes methodType)
		{
			// Find the attribute that has the handler on it.
			Control owningControl = null;

			// owningControl receives the control that carries the attribute. The attribute is
			// given that control before its delegate is invoked with this service.
			var attribute = form.GetAttribute<UISizeHandlerAttribute>(true, true, ref owningControl);
			if (attribute != null)
			{
				attribute.SetOwningControl(owningControl);

				attribute.InvokeDelegate(methodType, this);
			}
		}

		#region IUISizeRecallService Members

		void IUISizeRecallService.AttachTo(Form form)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form", "The UISizeService requires an instance of a Form to attach to.");
			}

			// Fixed-border forms are marked finished and hooked to nothing, so their size is never
			// recalled or saved.
			if (!form.FormBorderStyle.Is(FormBorderStyle.SizableToolWindow, FormBorderStyle.Sizable))
			{
				sizeRecallFinished = true;
				return;
			}

			sizeRecallFinished = false;
			form.Layout += LoadFormLayout;
			form.Activated += PerformPostResize;
		}

		void IUISizeRecallService.DetachFrom(Form form)
		{
			form.Layout -= LoadFormLayout;
			form.Activated -= PerformPostResize;
		}

		#endregion

		#region IServiceProvider Members

		/// <summary>
		/// Forwards every request to the wrapped provider, or returns null when there is none.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceProvider != null)
			{
				return serviceProvider.GetService(serviceType);
			}

			return null;
		}

		#endregion
	}
}
