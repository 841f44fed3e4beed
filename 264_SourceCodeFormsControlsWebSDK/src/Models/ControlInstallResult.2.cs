/*
 * Holds the outcome of installing a control: its status, description, definitions XML, a main
 * error and a list of extra validation reasons. The constructor starts every result unsuccessful
 * with an empty reasons list, and CreateError and AddError both force the status to Failed.
 */
using SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
    public class ControlInstallResult
    {
        /// <summary>
        /// Starting with an empty list lets AddError append to Reasons without a null check.
        /// </summary>
        public ControlInstallResult()
        {
            this.Success = false;
            this.Reasons = new List<ValidationResult>();
        }
        public InstallStatus StatusID { get; set; }
        public ControlType ControlDescription { get; set; }
        public string ControlDefinitionsXML { get; set; }

        /// <summary>
        /// Read-only text form of StatusID, such as "Failed" for InstallStatus.Failed.
        /// </summary>
        public string Status {
            get { return StatusID.ToString(); }
        }
        public bool Success { get; set; }
        public ErrorDescription Error { get; set; }
        public List<ValidationResult> Reasons { get; set; }
        public static ControlInstallResult CreateError(Exception exception)
        {
            var result = new ControlInstallResult();

            result.Success = false;
            result.Error = new ErrorDescription(exception.Message, "");
            result.StatusID = InstallStatus.Failed;

            return result;
        }

        /// <summary>
        /// The first error fills Error and returns. Each later error becomes an Error-type entry in
        /// Reasons with a new GUID as its ID, so the first message is never overwritten.
        /// </summary>
        public void AddError(Exception exception)
        {
            this.Success = false;
            this.StatusID = InstallStatus.Failed;
            if (this.Error == null)
            {
                this.Error = new ErrorDescription(exception.Message, "");
                return;
            }

            this.Reasons.Add(new ValidationResult
            {
                ID = Guid.NewGuid().ToString(),
                Message = exception.Message,
                Type = ValidationType.Error
            });
        }

    }
}
