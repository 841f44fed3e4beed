using System.Collections.Generic;
using System.Drawing;
using Microsoft.ManagementConsole;

namespace SourceCode.Management.SnapIns.Common
{
	/// <summary>
	/// Shares one map from image names to positions in a snap-in's SmallImages list across the
	/// whole process. A name is registered only once, and later calls with the same name are
	/// ignored even when they pass another snap-in.
	/// </summary>
	public static class IconIndexMapper
	{
		private static Dictionary<string, int> _imageMap;

		static IconIndexMapper()
		{
			_imageMap = new Dictionary<string, int>();
		}

		public static void AddImage(Image image, string name, SnapIn snapIn)
		{
			if (!_imageMap.ContainsKey(name))
			{
				snapIn.SmallImages.Add(image);
				// Right after Add, Count - 1 is the position of the image just added. For example,
				// with three images already present the new one gets index 3.
				_imageMap.Add(name, snapIn.SmallImages.Count - 1);
			}
		}

        public static void AddIcon(Icon icon, string name, SnapIn snapIn)
        {
            if (!_imageMap.ContainsKey(name))
            {
                snapIn.SmallImages.Add(icon);
                _imageMap.Add(name, snapIn.SmallImages.Count - 1);
            }
        }

        public static int GetImageIndex(string imageName)
		{
			var index = 0;

			// A miss leaves index at 0, because TryGetValue sets its out value to the default. An
			// unknown name therefore maps to the first image.
			_imageMap.TryGetValue(imageName, out index);

			return index;
		}
	}
}
