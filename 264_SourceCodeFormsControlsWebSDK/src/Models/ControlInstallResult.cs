/*
 * Result of installing a control, holding its status, description and definitions XML, a primary
 * error and any further validation messages.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
    public class ControlInstallResult
    {
        /// <summary>
        /// A new result starts as unsuccessful, with an empty list of reasons.
        /// </summary>
        public ControlInstallResult()
        {
            Success = false;
            Reasons = new List<ValidationResult>();
        }
        public InstallStatus StatusID { get; set; }

        public ControlType ControlDescription { get; set; }

        public string ControlDefinitionsXML { get; set; }

        /// <summary>
        /// Returns the enum member name, for example "Failed" for InstallStatus.Failed.
        /// </summary>
        public string Status => StatusID.ToString();
        
        public bool Success { get; set; }

        public ErrorDescription Error { get; set; }

        public List<ValidationResult> Reasons { get; set; }


        public static ControlInstallResult CreateError(Exception exception)
        {
            return new ControlInstallResult
            {
                Success = false,
                Error = new ErrorDescription(exception.Message, ""),
                StatusID=InstallStatus.Failed
            };
        }
        
        /// <summary>
        /// Marks the result as failed. The first exception becomes Error, and each later one is
        /// appended to Reasons as an error entry with a fresh GUID as its ID, so no message is
        /// dropped.
        /// </summary>
        public void AddError(Exception exception)
        {
            Success = false;
            StatusID = InstallStatus.Failed;
            if (Error == null)
            {
                Error = new ErrorDescription(exception.Message, "");
            }
            else
            {
                Reasons.Add(new ValidationResult
                {
                    ID = Guid.NewGuid().ToString(),
                    Message = exception.Message,
                    Type = ValidationType.Error
                });
            }
        }
    }
}
