/*
 * Holds a type name and an assembly path, relative to the folder of the templates config file. It
 * builds a toolbox bitmap by creating that type and calling the parameterless method, named by a
 * resource string, that returns an Icon.
 */
using System;

using System.IO;
using System.Reflection;

using System.Runtime.Serialization;

namespace SourceCode.MelneLin.Environment.Services
{
	[Serializable()]
	public class InteropToolboxItemSerializer
	{
		public string Type;
		public string TemplateAssemblyPath;

		public InteropToolboxItemSerializer()
		{
		}

		/// <summary>
		/// Reads nothing from the serialization info, so Type and TemplateAssemblyPath stay null.
		/// </summary>
		public InteropToolboxItemSerializer(SerializationInfo info, StreamingContext context)
		{ }

		/// <summary>
		/// gets the  bitmap from the template dlls . 
		/// </summary>
		/// <returns></returns>
		public System.Drawing.Bitmap GetImage()
		{
			string templatesPath = Path.GetDirectoryName(SourceCode.Configuration.ConfigurationManager.TemplatesConfigFile);

			object instance = null;

			try
			{
				instance = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(templatesPath, this.TemplateAssemblyPath))).CreateInstance(this.Type);
				System.Drawing.Icon icon = instance.GetType().InvokeMember(SourceCode.MelneLin.Resources.Resource2.String_Enviroment_ToolBoxSerilizerGetItemText, BindingFlags.InvokeMethod, null, instance, null) as System.Drawing.Icon;

				if (icon != null)
				{
					// resize to 16*16 when larger
					if (icon.Height > 16 || icon.Width > 16)
					{
						// An icon larger than 16 on either side is drawn scaled into a new 16x16
						// bitmap. A smaller one is converted as is, and a result that is not an
						// Icon gives null.
						System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 16);
						System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
						graphics.DrawIcon(icon, new System.Drawing.Rectangle(0, 0, 16, 16));
						graphics.Dispose();

						return bitmap;
					}

					return icon.ToBitmap();
				}

				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				instance = null;
			}
		}
	}
}
