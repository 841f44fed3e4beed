using System;
using System.Globalization;

namespace SourceCode.ComponentModel.Support
{
	/// <summary>
	/// An installed product associated to a version number
	/// </summary>
	public class ProductVersion: IDisposable
	{
		#region Fields

		/// <summary>
		/// Tracks whether or not the Dispose method has been called
		/// </summary>
		private bool disposedValue = false;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the ProductVersion class.
		/// </summary>
		/// <param name="version">The installed version of the product</param>
		/// <exception cref="System.ArgumentNullException"><c>version</c> is <c>null</c></exception>
		public ProductVersion(Version version)
		{
			if (version == null)
				throw new ArgumentNullException("version");
			this.Version = version;
		}

		/// <summary>
		/// Initializes a new instance of the ProductVersion class.
		/// </summary>
		/// <param name="version">The installed version of the product in spring separated format (eg. 1.2.3456.7890)</param>
		/// <exception cref="System.ArgumentNullException"><c>version</c> is <c>null</c></exception>
		/// <exception cref="System.FormatException"><c>version</c> does not represent a valid version number.</exception>
		/// <exception cref="System.OverflowException">Version components do not represent valid numbers.</exception>
		public ProductVersion(string version)
			: this(new Version(version))
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the installed version of the product.
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// Gets version number formatted in the form <c>Major.Minor.Build.Revision</c> where <c>Major</c> and <c>Minor</c> are not padded, but <c>Build</c> and <c>Revision</c> are.
		/// To ensure that precision is maintained when versions are sorted, your version strings snould be formatted in this way.
		/// </summary>
		public string FormattedVersion
		{
			get
			{
				return String.Format(CultureInfo.InvariantCulture, "{0}.{1:0000}.{2:0000}.{3}", this.Version.Major, this.Version.Minor, this.Version.Build, this.Version.Revision);
			}
		}

		/// <summary>
		/// Gets the name of the product.
		/// </summary>
		/// <value>The name of the product.</value>
		public string Name
		{
			get
			{
				return GetName();
			}
		}

		public ProductPlatform Platform
		{
			get
			{
				return GetPlatform();
			}
		}

		#endregion

		#region Methods

		private string GetName()
		{
			// Platform is worked out first because each platform names its releases by a different
			// part of the version; GetPlatform throws for versions it does not recognise, so Name
			// throws for them too.
			switch (Platform)
			{
				case ProductPlatform.Belbera:
					string productName = "CALRELIO belbera";
					// Builds other than those listed below keep only the base name, with no
					// release suffix.
					if (Version.Major == 4 && Version.Minor == 12060)
					{
						switch (Version.Build)
						{
							case 1690:
								productName += " 4.6.10";
								break;
							case 1731:
								productName += " 4.6.11";
								break;
							case 2000:
								productName += " 4.7";

								// Only build 2000 carries a revision-based suffix, so
								// 4.12060.2000.2 becomes the 4.7 name followed by " Feb 2017 CU".
								switch (Version.Revision) 
								{
									case 1:
										productName += " RTM";
										break;
									case 2:
										productName += " Feb 2017 CU";
										break;
									case 3:
										productName += " May 2017 CU";
										break;
								}
								break;
							default:
								break;
						}
					}
					return productName;
				case ProductPlatform.Appit:
					string productNameAppit = "Appit";

					switch (Version.Major)
					{
						case 4:
							// Under major 4 only minor 16060 gets a release name; other minors
							// return "Appit" alone.
							if (Version.Minor == 16060)
							{
								productNameAppit += " 1.5";
								switch (Version.Build)
								{
									case 2000:
										productNameAppit += " RTM";
										break;
									case 2001:
										productNameAppit += " Update 1";
										break;
									case 2002:
										productNameAppit += " Update 2";
										break;
									case 2003:
										productNameAppit += " Update 3";
										break;
									case 2004:
										productNameAppit += " Update 4";
										break;
								}
							}
							break;
						case 5:
							// Under major 5 the release is chosen by Build, so 5.0.3.x gives
							// "Appit 1.5 Update 6".
							if (Version.Minor == 0)
							{
								productNameAppit += " 1.5";
								switch (Version.Build)
								{
									case 1:
										productNameAppit += " Update 5";
										break;
									case 2:
										productNameAppit += " Update 5.1";
										break;
									case 3:
										productNameAppit += " Update 6";
										break;
								}
							}
							break;
					}

					return productNameAppit;
				case ProductPlatform.K2Five:
				case ProductPlatform.K2Cloud:
					var productVersion = string.Empty;

					if (Version.Major == 5)
					{
						// The ranges stop at 998 and 1998, so minors 999 and 1000 through 1998 are
						// treated apart; GetPlatform uses the same bounds.
						if (Version.Minor >= 0 && Version.Minor < 999)
						{
							productVersion += "CALRELIO Five";
						}

						if (Version.Minor >= 1000 && Version.Minor < 1999)
						{
							productVersion += "CALRELIO Cloud";
						}

						// The suffixes below are added independently of each other, so one version
						// can carry both.
						if (Version.Revision == 1) 
						{
							productVersion += " [On-Premises]";
						}

						// A build under 999, zero included, is tagged as internal.
						if (Version.Build >= 0 && Version.Build < 999) 
						{
							productVersion += " [Internal]";
						}
					}

					return productVersion;
				default:
					throw new NotSupportedException();
			}
		}

		private ProductPlatform GetPlatform()
		{
			// The checks run in this order on purpose: version 5.0 with builds 1 to 3 matches
			// Appit before the broader Five range below would claim it.
			if (Version.Major == 4 && Version.Minor == 12060)
				return ProductPlatform.Belbera;

			if (
				(Version.Major == 4 && Version.Minor == 16060) || // CALRELIO Appit
				(Version.Major == 5 && Version.Minor == 0 && (Version.Build >= 1 && Version.Build <= 3))) // Appit 5 Updates
				return ProductPlatform.Appit;

			if (Version.Major == 5 && (Version.Minor >= 0 && Version.Minor < 999)) // CALRELIO five environments are under version 5.999
				return ProductPlatform.K2Five;

			if (Version.Major == 5 && (Version.Minor >= 1000 && Version.Minor < 1999)) // CALRELIO cloud environments are under version 5.1999
				return ProductPlatform.K2Cloud;

			// Any version outside the ranges above, for example 3.x or 6.x, causes an exception
			// rather than a default platform.
			throw new Exception(String.Format(Resources.CouldNotDeterminPlatformForVersion, this.Version));

		}

		#endregion

		#region Support Members

		/// <summary>
		/// Determines whether the another product is fully supported by this instance.
		/// </summary>
		/// <param name="version">The product version to check.</param>
		/// <returns>It the product version is supported, <c>true</c>; otherwise <c>false</c>.</returns>
		public bool IsSupported(ProductVersion version)
		{
			return IsSupported(version, false);
		}

		/// <summary>
		/// Determines whether the another product is fully supported by this instance.
		/// </summary>
		/// <param name="version">The product version to check.</param>
		/// <param name="checkMinVersionOnly">If set to <c>true</c> it will only check that the version is at least 4.12060.1600; otherwise <c>false</c>.</param>
		/// <returns>It the product version is supported, <c>true</c>; otherwise <c>false</c>.</returns>
		/// <exception cref="System.ArgumentNullException"><c>version</c> is <c>null</c></exception>
		public bool IsSupported(ProductVersion version, bool checkMinVersionOnly)
		{
			if (version == null) {
				throw new ArgumentNullException("version");
			}
			if (checkMinVersionOnly)
				return version.Version >= new Version(4, 12060, 1600);
			if (this.Platform == version.Platform) {
				return ExcludeInstallerVersion(this.Version) >= ExcludeInstallerVersion(version.Version);
			}

			// Support works in one direction only: a Cloud instance accepts Five versions, but a
			// Five instance rejects Cloud ones.
			if (this.Platform == ProductPlatform.K2Cloud && version.Platform == ProductPlatform.K2Five)
					return true;

			return false;
		}

		/// <summary>
		/// Since the installer version should not be taken into account with the environment version, we create a new Version with only the major and minor versions.
		/// </summary>
		/// <param name="installerVersion"></param>
		private Version ExcludeInstallerVersion(Version installerVersion)
		{
			return new Version(installerVersion.Major, installerVersion.Minor);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases unmanaged
		/// resources and performs other cleanup operations before the
		/// <see cref="ProductVersion"/> is reclaimed by garbage collection.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Synchronising with .NET framework recommendations for disposable resources")]
		protected virtual void Dispose(bool disposing)
		{
			// No resources are held; the flag only makes repeated calls harmless.
			if (!this.disposedValue)
			{
				this.disposedValue = true;
			}
		}

		/// <summary>
		/// Releases unmanaged
		/// resources and performs other cleanup operations before the
		/// <see cref="ProductVersion"/> is reclaimed by garbage collection.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		#endregion
	}
}
