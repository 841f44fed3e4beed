/*
 * Validates an optional URL property: null, empty or non-string values pass, and any other value
 * must parse as an absolute URL whose scheme is http or https.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.PdfConverter.Api.Controllers.ValidationAttributes
{

    public class HttpSchemeAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            string strValue = value as string;
            if (!String.IsNullOrEmpty(strValue))
            {
                // Relative or malformed strings fail the TryCreate step, so they are rejected.
                bool isHttpScheme = Uri.TryCreate(strValue, UriKind.Absolute, out Uri uriResult)
                          && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                return isHttpScheme;
            }
            return true;
        }
    }
}
