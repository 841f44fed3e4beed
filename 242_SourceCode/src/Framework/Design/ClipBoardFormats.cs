/*
 * Exposes four fixed clipboard format identifier strings as static read-only fields, so every
 * caller that places or reads these formats uses identical text.
 */
namespace SourceCode.Framework.Design
{
    public class ClipBoardFormats
    {
        static public readonly string CF_PersistableObjectFormatList = "CF_PERSISTABLEOBJECTFORMATLIST";
        static public readonly string CF_PersistableObjectFormat	   = "CF_PERSISTABLEOBJECTFORMAT";
        static public readonly string CF_GetPersistableObjectFormatListFromDesigner	= "CF_GETPERSISTABLEOBJECTFORMATLISTFROMDESIGNER";
        static public readonly string CF_ArtifactFormat				= "CF_ARTIFACTFORMAT";
    }
}
