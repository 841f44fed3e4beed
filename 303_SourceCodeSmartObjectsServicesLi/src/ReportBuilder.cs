/*
 * Fills HTML template strings from the resources with license and user data to produce one HTML
 * report. BuildReport drives the work: ProductDetails replaces {LicenseDetails} (or the heading
 * and placeholder are stripped), UserDetails replaces {UserDetails}, and {CSS} gets the style
 * sheet with the logo embedded as Base64. The _report string is the shared state that each step
 * edits in place with string.Replace. An instance therefore yields one report; a second call finds
 * its placeholders already gone and returns the first result unchanged. Images are inlined through
 * GetBase64StringFromBitmap, so the HTML needs no external files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Licensing
{
	/// <summary>
	/// Any use of this class raises a compiler warning that points to the template-based
	/// replacement.
	/// </summary>
	[Obsolete("This class is obsolete. Use the T4 Template class instead.")]
	class ReportBuilder
	{
		private string _report = Properties.Resources.ReportMain;
		/// <summary>
		/// UserDetails fills Header, but Header is kept apart from _report, so the string
		/// BuildReport returns does not include it.
		/// </summary>
		private string _header = Properties.Resources.Header;

		public string Header
		{
			get { return _header; }
			private set { _header = value; }
		}

		/// <summary>
		/// Builds a report with the provided detils
		/// </summary>
		/// <param name="products">Products to list</param>
		/// <param name="users">Users to list</param>
		/// <param name="showUserNames">True if user names should be used - otherwise credential ids are used.</param>
		/// <param name="showLicenseDetails">True is license deatils should be listed</param>
		/// <returns></returns>
		internal string BuildReport(IEnumerable<LicenseObject> products, IList<UserObject> users, bool showUserNames, bool showLicenseDetails)
		{
			// Without license details, both the section heading and its placeholder are removed so
			// no empty section is left behind.
			if (showLicenseDetails)
				ProductDetails(products);
			else
				_report = _report.Replace("<div class=\"head\">License Details</div>", string.Empty).Replace("{LicenseDetails}", string.Empty);
			
			// Runs for every report and replaces {UserDetails}. The users list must not be empty,
			// because UserDetails divides by the user count and decimal division by zero throws.
			UserDetails(users, showUserNames);

			// With the license section gone, the triple line break that followed it is removed
			// too.
			if(!showLicenseDetails)
				_report = _report.Replace("<br/><br/><br/>", string.Empty);

			// Runs last: the logo is Base64-encoded into the style sheet's {Logo}, then the whole
			// sheet replaces {CSS}.
			_report = _report.Replace("{CSS}", Properties.Resources.style.Replace("{Logo}", GetBase64StringFromBitmap(Properties.Resources.logo)));

			return _report;
		}///BuildReport

		/// <summary>
		/// Replace the licence details placeholders with the products/licences passed through.
		/// </summary>
		/// <param name="products"></param>
		private void ProductDetails(IEnumerable<LicenseObject> products)
		{
            // Collects one ProductBody block per product and replaces {LicenseDetails} once after
            // the loop; an empty products sequence replaces it with nothing.
            var s = string.Empty;
			
			foreach (var product in products)
			{
			    var textInfo = CultureInfo.InvariantCulture.TextInfo;
				
                var title = Properties.Resources.ProductTitle;
				var body = string.Empty;
				var sideA = string.Empty;
				var sideB = string.Empty;

				title = title.Replace("{Product}", product.Product);

				body = Properties.Resources.ProductItem;
				body = body.Replace("{Object1}", "License Type:");
				// The value is lower-cased first because ToTitleCase leaves all-uppercase words
				// unchanged; an all-caps value such as ABC becomes Abc.
				body = body.Replace("{Object2}", textInfo.ToTitleCase(product.Type.ToString().ToLower()));
				sideA = body;

				body = Properties.Resources.ProductItem;
				body = body.Replace("{Object1}", "Expiration:");
				body = body.Replace("{Object2}", product.ExpireDate.ToShortDateString());
				
				sideB = body;

				// The usage graph appears only for products with a nonzero user limit, and that
				// check also guards both divisions below.
				if (product.LicensedObjectsUsers != 0)
				{
					body = Properties.Resources.ProductItem;
					body += Properties.Resources.Graph;

					body = body.Replace("{Object1}", "Users");

					if (product.UsedObjectsUsers <= product.LicensedObjectsUsers)
					{
						body = body.Replace("{Object2}", string.Empty);
						body = body.Replace("{Type}", "Users");
						body = body.Replace("{LeftValue}", product.UsedObjectsUsers + " Used");
						body = body.Replace("{RightValue}", product.LicensedObjectsUsers + " Licenses");

						// Percentage of licenses used. For example, 3 used of 400 is 0.75, which
						// is raised to 1 so a small nonzero use still shows; 1 of 3 rounds to
						// 33.3333, leaving 66.6667 on the right.
						var perc = ((decimal)product.UsedObjectsUsers / (decimal)(product.LicensedObjectsUsers)) * 100;
						if (perc < 1 && perc > 0)
							perc = 1;

						perc = Math.Round(perc, 4);

						body = body.Replace("{LeftGraphValue}", perc.ToString() + "%");
						body = body.Replace("{RightGraphValue}", (100 - perc).ToString() + "%");
					}
					else
					{
						body = body.Replace("{Object2}", string.Empty);

						body = body.Replace("{Type}", "licence-exceeded");
						body = body.Replace("{RightValue}", product.UsedObjectsUsers + " Used " + "(Exceeded by " + (product.UsedObjectsUsers - product.LicensedObjectsUsers) + ")");
						body = body.Replace("{LeftValue}", "Licensed " + product.LicensedObjectsUsers);

						// Over the limit the bar flips and the licensed share of actual use fills
						// the left. For example, 10 licensed and 12 used gives 83.3333% left and
						// 16.6667% right, and the label reads 12 Used (Exceeded by 2).
						var perc = ((decimal)product.LicensedObjectsUsers / (decimal)(product.UsedObjectsUsers)) * 100;
						if (perc < 1 && perc > 0)
							perc = 1;

						perc = Math.Round(perc, 4);

						body = body.Replace("{LeftGraphValue}", perc.ToString() + "%");
						body = body.Replace("{RightGraphValue}", (100 - perc).ToString() + "%");
					}

					sideA += body;
				}//if

				if (product.Workflows != 0)
				{
					body = Properties.Resources.ProductItem;
					body = body.Replace("{Object1}", "Workflows:");
					body = body.Replace("{Object2}", product.Workflows.ToString());

					// Workflows go in the right column when the user graph already occupies the
					// left one, and in the left column otherwise.
					if (product.LicensedObjectsUsers != 0)
						sideB += body;
					else
						sideA += body;

					body = string.Empty;
				}//if

				// A nonempty right column gives a two-column layout with the has-spacer class and
				// a spacer after the left details; otherwise only the left column is wrapped.
				if(!string.IsNullOrEmpty(sideB))
				{
					body = Properties.Resources.ProductBody;
					body = body.Replace("{Spacer}", "has-spacer");

					sideA += Properties.Resources.Spacer;

					sideA = Properties.Resources.ProductDetails.Replace("{Position}", "left").Replace("{Details}", sideA);
					sideB = Properties.Resources.ProductDetails.Replace("{Position}", "right").Replace("{Details}", sideB);

					body = body.Replace("{Details}", title + sideA + sideB);

					s = s + body;
				}
				else
				{
					body = Properties.Resources.ProductBody;
					body = body.Replace("{Spacer}", string.Empty);

					sideA = Properties.Resources.ProductDetails.Replace("{Position}", "left").Replace("{Details}", sideA);
					body = body.Replace("{Details}", title + sideA);

					s = s + body;
				}
			}

			_report = _report.Replace("{LicenseDetails}", s);
		}///ProductDetails

		/// <summary>
		/// Replace the user details placeholders with the user objects passed through.
		/// </summary>
		/// <param name="users"></param>
		/// <param name="showUserNames">True if the user names should be visible - otherwise the credential ids will be visible</param>
		private void UserDetails(IList<UserObject> users, bool showUserNames)
		{
            var s = string.Empty;

			// Each user becomes one row: the fully qualified name or the credential id, the last
			// login formatted in the current culture, and a tick or cross image inlined as a PNG
			// data URI.
			foreach (var user in users)
			{
				var details = Properties.Resources.UserDetails;

				if(showUserNames)
					details = details.Replace("{UserName}", user.UserName.FQN).Replace("{LogDate}", user.LastLogin.ToString());
				else
                    details = details.Replace("{UserName}", user.CredentialID.ToString()).Replace("{LogDate}", user.LastLogin.ToString());

				if (user.IsActive)
				{
					details = details.Replace("{Active}", "<img src='data:image/png;base64," + GetBase64StringFromBitmap(Properties.Resources.tick) + "' />");
				}//if
				else
				{
					details = details.Replace("{Active}", "<img src='data:image/png;base64," + GetBase64StringFromBitmap(Properties.Resources.cross) + "' />");
				}//if

				s = s + details;
			}

			Header = Header.Replace("{Spacer}", s);

			var graph = Properties.Resources.Graph;
			var activeUsers = users.Count(x => x.IsActive);

			// Active share of all users. For example, 3 active of 4 gives 75% and 25%; a share
			// under 1% is raised to 1, as in ProductDetails.
			var perc = ((decimal)activeUsers / (decimal)(users.Count)) * 100;
			if (perc > 0 && perc < 1)
				perc = 1;

			perc = Math.Round(perc, 4);
							
			graph = graph.Replace("{Type}", "Users");
			graph = graph.Replace("{LeftGraphValue}", perc.ToString() + "%");
			graph = graph.Replace("{RightGraphValue}", (100 - perc) + "%");
			graph = graph.Replace("{LeftValue}", activeUsers + " Active" + " (" + (users.Count - activeUsers) + " Inactive )");
			graph = graph.Replace("{RightValue}", users.Count + "  Users");

			s = Properties.Resources.UserMain.Replace("{Users}", s).Replace("{Graph}", graph);

			_report = _report.Replace("{UserDetails}", s);
		}///UserDetails

		/// <summary>
		/// Retrieve <see cref="Bitmap"/> as Base64 <see cref="string"/>
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		private string GetBase64StringFromBitmap(Bitmap image)
		{
			using (var ms = new MemoryStream())
			{
				// Saves the bitmap in its own RawFormat and returns the stream's bytes as Base64;
				// the stream is disposed once the string is built.
				image.Save(ms, image.RawFormat);

				var toBase64 = Convert.ToBase64String(ms.ToArray());
				
				return toBase64;
			}}///GetBase64StringFromBitmap

	}///ReportBuilder
}
