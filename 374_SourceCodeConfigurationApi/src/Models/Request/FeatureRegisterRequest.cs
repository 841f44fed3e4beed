using System.ComponentModel.DataAnnotations;

namespace SourceCode.Configuration.Api.Models.Request
{
    public class FeatureRegisterRequest
    {
        [Required]
        public string FeatureName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Nullable, so that a body without it fails validation instead of registering the feature as inactive.
        /// </summary>
        [Required]
        public bool? IsActive { get; set; }
    }
}
