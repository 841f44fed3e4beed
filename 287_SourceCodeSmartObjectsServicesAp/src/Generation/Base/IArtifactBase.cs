/*
 * Declares the five lifecycle calls an artifact exposes: configure, create, update and two deploy
 * variants.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    public interface IArtifactBase
    {
        void Configure();
        void Create();
        void Update();
        void DeployNew();
        void Deploy();
    }
}
