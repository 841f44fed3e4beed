/*
 * Runs a fixed chain of upgraders over a process definition's JSON in list order, each one
 * receiving the output of those before it through processInfo.Json. Whether an upgrader applies is
 * judged against the process's original DesignerVersion, which this loop never changes, so every
 * applicable upgrader runs in one pass. The provider reports only through logging whether anything
 * changed, and returns the final JSON.
 */
using Newtonsoft.Json;
using SourceCode.Designer.Client;
using SourceCode.BeltaTia.ProcessBase;
using Serilog;
using System;
using System.Security.Principal;
using SourceCode.WebDesigner.Interfaces.Providers;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class UpgradeProvider : IUpgradeProvider
    {
        private readonly ILogger _logger;
        private IDesignerClient DesignerClient { get; set; }
        private JsonSerializerSettings JsonSerializerSettings { get; set; }

        /// <summary>
        /// Order matters, because later upgraders run on JSON already changed by earlier ones. The
        /// instances live as long as this provider, so state such as a stored upgraded flag carries
        /// across calls.
        /// </summary>
        internal List<IUpgrade> _upgraders = new List<IUpgrade>
        {
            new V1SmartWizardUpgrade(),
            new V5RichTextUpgrade(),
            new V5SmartWizardUpgrade(),
            new V6DuplicateItemRefUpgrade(),
            new V7DuplicateDataFieldUpgrade(),
            new V8DeadlineRepetitionsUpgrade(),
            new V9ReturnsArrayUpgrade(),
            new V10SmartWizardUpgrade(),
            new V11SmartWizardUpgrade(),
            new V13ItemRefControlNameUpgrade(),
            new V14TaskPriorityUpgrade()
        };

        public UpgradeProvider(IDesignerClient designerClient, JsonSerializerSettings jsonSerializerSettings, ILogger logger)
        {
            DesignerClient = designerClient;
            JsonSerializerSettings = jsonSerializerSettings;
            _logger = logger.ForContext<UpgradeProvider>();
        }

        /// <summary>
        /// Runs every applicable upgrader over the process definition JSON.
        /// </summary>
        /// <param name="processInfo"> Process whose JSON definition is upgraded </param>
        public string UpgradeJson(IProcessInfo processInfo)
        {
            bool upgraded = false;
            int currentDesignerVersion = VersionManager.GetCurrentVersion();
            // check all upgraders.
            foreach (var upgrader in _upgraders)
            {
                try
                {
                    // Initialize runs on every upgrader, even those that then turn out not to
                    // apply.
                    upgrader.Initialize(DesignerClient, JsonSerializerSettings);
                    if (upgrader.IsValidUpgrade(processInfo.DesignerVersion))
                    {
                        if (upgrader.IsUpgradeRequired(processInfo.DesignerVersion.ToString(), processInfo.Json))
                        {
                            _logger.Information($"Is valid upgrade and upgrade is required. From {processInfo.DesignerVersion.ToString()} to {VersionManager.GetCurrentVersion()} for upgrader V {upgrader.UpgraderVersionNumber}");
                            string jsonDefinition = processInfo.Json;
                            upgrader.Upgrade(ref jsonDefinition);
                            processInfo.Json = jsonDefinition;
                            // track upgraded status.
                            if (!upgraded)
                            {
                                // Once the flag is true it stays true; later upgraders still run,
                                // but are not asked again.
                                upgraded = upgrader.Upgraded();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Error in upgrader {upgrader}", upgrader);
                    // The exception is rethrown after logging, so the remaining upgraders are
                    // skipped and the caller gets no JSON, though processInfo.Json already holds
                    // the earlier upgraders' changes.
                    throw;
                }
            }

            if (!upgraded)
            {
                _logger.Information("No upgrade needed. Json not upgraded.");
            }
            else
            {
                _logger.Information("One or more upgrades performed.");
            }

            // return json.
            return processInfo.Json;
        }
    }
}
