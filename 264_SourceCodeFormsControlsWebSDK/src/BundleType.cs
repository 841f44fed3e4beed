/*
 * Flag values name the kinds of client resource bundles. Each composite member joins one scope bit
 * (Designer or Runtime) with one file-type bit (JS or CSS). An internal collection contract holds
 * BundleInfo entries that can be listed by those flags.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Defines the supported ClientResource bundling outputs
	/// </summary>
	[Flags]
	public enum BundleType
	{
		/// <summary>No bundle</summary>
		None = 0x00,
		/// <summary>All javascript (js) file resources</summary>
		JS = 0x01,
		/// <summary>All cascading stylesheet (css) file resources</summary>
		CSS = 0x02,
		/// <summary>All JSON (json) resource files</summary>
		JSON = 0x04,
		/// <summary>All ViewDesigner client resource files (scripts, styles and resources)</summary>
		Runtime = 0x08,
		/// <summary>ViewDesigner client resource files for the Designer scope</summary>
		Designer = 0x10,
		/// <summary>ViewDesigner client resource files for the Preview, which is <![CDATA[ Runtime & Preview.Theme ]]></summary>
		Preview = 0x20,
		/// <summary>Resources at an outside address, which a control registers on its page at runtime instead of bundling</summary>
		External = 0x40,
		/// <summary>The control packs' names for the style sheet and script bundles</summary>
		StyleInternal = CSS,
		ScriptInternal = JS,
		/// <summary>The forms site's names for a control's scripts and style sheets of the Designer and Runtime scopes</summary>
		DesignTimeScript = Designer | JS,
		/// <summary>
		/// A composite value carries two bits. For example, RunTimeScript is 0x08 | 0x01 = 0x09, so
		/// a HasFlag test for either Runtime or JS matches it. StyleInternal and ScriptInternal
		/// share the plain CSS and JS values.
		/// </summary>
		RunTimeScript = Runtime | JS,
		DesignTimeCSS = Designer | CSS,
		RunTimeCSS = Runtime | CSS,
	}

	internal interface IBundleInfoCollection : IEnumerable<BundleInfo>
	{
		void MergeList(IEnumerable<BundleInfo> list);
		IEnumerable<BundleInfo> GetBundleList(BundleType bundleType);
		IEnumerable<BundleInfo> GetBundleList();
		void AddBundleFile(string bundleName, BundleType bundleType, Type type, String bundleFile, int order);
		void Sort(Comparison<BundleInfo> comparison);
	}
}
