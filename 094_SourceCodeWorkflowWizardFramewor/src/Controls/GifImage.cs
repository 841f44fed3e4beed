/*
 * Shows a System.Drawing bitmap in a WPF Image, letting ImageAnimator advance its frames while the
 * control is loaded and rebuilding Source from the current frame on each change.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// Shows an animated GIF bitmap, frame after frame, while the control is loaded.
	/// </summary>
	public class GifImage : System.Windows.Controls.Image
	{
		private Bitmap _bitmap;
		private bool _animating;

		public GifImage()
		{
			Loaded += (s, e) => StartAnimation();
			Unloaded += (s, e) => StopAnimation();
		}

		public Bitmap Bitmap
		{
			get { return _bitmap; }
			set
			{
				// The old bitmap must be unregistered before the field changes, because
				// StopAnimation passes the field to ImageAnimator.
				StopAnimation();
				_bitmap = value;
				ShowFrame();
				if (IsLoaded)
					StartAnimation();
			}
		}

		private void StartAnimation()
		{
			if (_bitmap == null || _animating || !ImageAnimator.CanAnimate(_bitmap))
				return;
			ImageAnimator.Animate(_bitmap, OnFrameChanged);
			_animating = true;
		}

		private void StopAnimation()
		{
			if (!_animating)
				return;
			ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
			_animating = false;
		}

		private void OnFrameChanged(object sender, EventArgs e)
		{
			// Frame changes arrive off the UI thread, so the update is queued onto the control's
			// dispatcher.
			Dispatcher.BeginInvoke(new Action(ShowFrame));
		}

		private void ShowFrame()
		{
			if (_bitmap == null)
			{
				Source = null;
				return;
			}
			ImageAnimator.UpdateFrames(_bitmap);
			Source = CommonMethods.CreateBitmapSourceFromBitmap(_bitmap);
		}
	}
}
