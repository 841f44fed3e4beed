namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// The deployment of one artifact of an installed accelerator, recorded against its audit.
    /// </summary>
    public class AuditData
    {
        public int AuditId { get; set; }

        public string ArtifactId { get; set; }

        public string ArtifactName { get; set; }

        public bool DeploymentResult { get; set; }

        public string DeploymentError { get; set; }

        public int DeploymentTime { get; set; }
    }
}
