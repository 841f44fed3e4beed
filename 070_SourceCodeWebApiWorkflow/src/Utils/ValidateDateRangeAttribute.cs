/*
 * Validation rule for a sleep date. Null passes; otherwise the date, converted to UTC, must be
 * later than now and at most int.MaxValue seconds (about 68 years) ahead.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Web.Api.Workflow.Utils
{
    public class ValidateDateRangeAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }
            // ToUniversalTime treats values of unspecified kind as local time. A value that is not
            // a DateTime makes the cast throw.
            var utcDate = ((DateTime)value).ToUniversalTime();
            if (utcDate <= DateTime.UtcNow)
            {
                return new ValidationResult("Cannot sleep an item before current date");
            }
            var maxDate = DateTime.UtcNow.AddSeconds(int.MaxValue);
            if (utcDate > maxDate)
            {
                return new ValidationResult("Cannot sleep an item beyond " + maxDate.ToString("u"));
            }
            return ValidationResult.Success;
        }
    }
}
