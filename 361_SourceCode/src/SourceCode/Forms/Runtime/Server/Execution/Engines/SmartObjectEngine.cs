using System;
using System.Security.Claims;
using System.Web;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Management;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Runtime.Server.Execution.Engines
{
    internal class SmartObjectEngine : BaseEngine
    {
        private IRuntimeSecurityProvider _securityProvider;
        private ISmartObjectIntegrator _soIntegrator;

        internal ISmartObjectIntegrator SOIntegrator
        {
            get
            {
                if (this._soIntegrator == null)
                {
                    this._soIntegrator = new FormRuntime();
                    // The default integrator is flagged for server execution before its first use.
                    this._soIntegrator.IsServerExecution = true;
                }
                return this._soIntegrator;
            }
            set
            {
                this._soIntegrator = value;
            }
        }

        internal IRuntimeSecurityProvider SecurityProvider
        {
            get
            {
                if (this._securityProvider == null)
                {
                    this._securityProvider = new FormRuntime();
                }
                return this._securityProvider;
            }
            set
            {
                this._securityProvider = value;
            }
        }


        internal override BrokerObjectCollection Execute()
        {
            // This empty collection is what is returned only if nothing replaces it; the
            // integrator's result replaces it below.
            var returnCollection = new BrokerObjectCollection();
            var brokerCollectionSet = new BrokerCollectionSet();

            try
            {
                // apply new clientServer for SO (if necessary)
                this.ApplyReusableSmartObjectClientServer();

                // The cast throws when BrokerItem is not a BrokerSmartObject; the catch below logs
                // that exception and rethrows it.
                var soBroker = (BrokerSmartObject)this.BrokerItem;
                this.EnsureMethodNameDecryption(soBroker);

                // Method names are decrypted in place first, so the integrator receives the
                // readable names.
                returnCollection = this.SOIntegrator.SmartObjectExecution(soBroker, (SmartObjectBrokerMetaData)this.BrokerMetaData);

                // The main result is wrapped in a set because dependency processing works on a
                // whole set of collections.
                brokerCollectionSet.Add(returnCollection);

                // process additional SOs, dynProcs, subForms... post-processing of main SO invoke
                this.SOIntegrator.AdaptDependenciesForBrokerObject(brokerCollectionSet);

            }
            catch (Exception ex)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Runtime, "SSRE SO Execution: " + ex.Message, LogType.ErrorLog);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
            finally
            {
                // Cleanup runs after success and after failure alike.
                this.SOIntegrator.CleanupSOInstances();
            }

            return returnCollection;
        }

        private void EnsureMethodNameDecryption(Runtime.Execution.BrokerSmartObject so)
        {
            if (this.SecurityProvider.ObfuscateMethodNames == true)
            {
                this.SecurityProvider.DecryptSmartObjectMethodNames(so);
            }

        }

        private void ApplyReusableSmartObjectClientServer()
        {
            // If the context already holds a connection, it is pushed into the integrator.
            // Otherwise the integrator's own connection is stored on the context, so later engines
            // in the same run reuse it. A null context leaves the integrator's connection
            // untouched.
            var reusableSmoClientServer = this.ExecutionContext?.SmartObjectClientServer;
            if (reusableSmoClientServer == null)
            {
                reusableSmoClientServer = this.SOIntegrator.SmoClientServer;
                if (ExecutionContext != null)
                {
                    ExecutionContext.SmartObjectClientServer = reusableSmoClientServer;
                }
            }
            else
            {
                this.SOIntegrator.SmoClientServer = reusableSmoClientServer;
            }
        }
    }
}
