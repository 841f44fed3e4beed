/*
 * Sets a SmartObject's IsSystem flag on the server. The SmartObject is found by GUID or, when no
 * GUID is given, by a name that the server provider resolves. A SmartObject that cannot be found
 * is logged rather than treated as an error.
 */
using System;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.SmartObjects
{
    public class UpdateSmartObjectIsSystem : SmartObjectsActionBase
    {
        public const string TargetParameterSmartObjectGuid = "SmartObjectGuid";
        public const string TargetParameterSmartObjectName = "SmartObjectName";
        public const string TargetParameterIsSystem = "IsSystem";

        public UpdateSmartObjectIsSystem()
        {
            TargetParameters.AddRange(new []{
                new TargetParameter(TargetParameterSmartObjectGuid, true){DesiredvalueType = DesiredValueType.Guid,  Required = false},
                new TargetParameter(TargetParameterSmartObjectName, true){DesiredvalueType = DesiredValueType.String, Required = false},
                new TargetParameter(TargetParameterIsSystem, true){DesiredvalueType = DesiredValueType.String, Required = false}
            });
        }

        public override bool ExecuteTarget(Target target, IServerProvider serverProvider)
        {
            // An absent or unparsable GUID leaves Guid.Empty, which sends control to the name
            // lookup below.
            Guid.TryParse(target.GetValue(TargetParameters[TargetParameterSmartObjectGuid], true), out var smartObjectGuid);
            var smartObjectName = target.GetValue(TargetParameters[TargetParameterSmartObjectName], true);
            // A missing value defaults to "false", and any text that bool.TryParse rejects, such
            // as "yes", also yields false.
            bool.TryParse(target.GetValue(TargetParameters[TargetParameterIsSystem], true) ?? "false", out var isSystem);

            if (smartObjectGuid.Equals(Guid.Empty))
            {
                if (string.IsNullOrWhiteSpace(smartObjectName))
                    throw new ArgumentException(Resources.ExceptionSmartObjectNameOrGuidRequired);

                var guid = serverProvider.GetSmartObjectGuid(smartObjectName);
                if (!guid.HasValue)
                {
                    Logging.Log.Write(Resources.LoggingSmartObjectNotFound, smartObjectName);
                    // An unknown name is not a failure, and the action still reports success.
                    return true;
                }

                smartObjectGuid = guid.Value;
            }

            Logging.Log.Write(Resources.LoggingUpdateSmartObjectIsSystem, smartObjectGuid, isSystem);
            if(!serverProvider.UpdateSmartObjectIsSystem(smartObjectGuid, isSystem))
                Logging.Log.Write(Resources.LoggingSmartObjectNotFound, smartObjectName);

            // Every path that does not throw reports success, even when the update finds nothing.
            return true;
        }
    }
}
