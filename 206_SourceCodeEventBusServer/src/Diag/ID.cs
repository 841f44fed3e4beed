/*
 * Names the numeric message codes for the event bus server's start-up, polling, custom-event and
 * event-recorder steps, with the cleanup and error codes kept apart from 7493 upward. The values
 * are const, so the compiler copies them into every calling assembly at build time; changing one
 * requires those callers to be rebuilt before they log the new number.
 */
namespace Diag
{
    /// <summary>
    /// Message codes the event bus server logs; ServerImplimentation and ServerDAL log the rest of
    /// the 7000 range by number (7498: an exception).
    /// </summary>
    public static class ID
    {
        public const long EventBusServerProcessingStart = 7005;
        public const long EventBusServerInitializeConfig = 7006;
        public const long EventBusServerContinueTestConnectivity = 7007;
        public const long EventBusServerSetupServiceStartProcessing = 7008;
        public const long EventBusServerSetupLaunchingPolling = 7009;
        public const long EventBusServerStartedPollingMSMQ = 7010;
        public const long EventBusServerProcessingCustomEvent = 7011;
        public const long EventBusServerExecuteAssembly = 7014;
        public const long EventBusLoadEventRecorder = 7015;
        public const long EventBusLoadEventRecorderLoaded = 7016;
        public const long EventBusServerQueueFilledEventRecorders = 7019;
        public const long EventBusServerCleanupUnusedQueue = 7493;
        public const long EventBusServerExecuteAssemblyError = 7494;
        public const long EventBusServerInitializeConfigError = 7495;
        public const long EventBusServerException = 7498;
    }
}
