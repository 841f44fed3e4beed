/*
 * Models a deployment plan as an ordered, read-only list of steps, where each step is a typed,
 * read-only list of deployment items. Each item pairs a typed item with the service that deploys
 * it. It reads and writes its result through getter and setter delegates given at construction, so
 * the result lives wherever the caller keeps it. Serialization flattens the plan into counted,
 * indexed keys: the step count, then for each step the step object, its item count and each item's
 * Id. Deserialization rebuilds steps whose items carry only that Id.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

#endregion

namespace SourceCode.ComponentModel
{
    [Serializable]
    public class DeploymentItem : ISerializable
    {
        private uint _id;
        /// <summary>
        /// The DeploymentResult property forwards to these two delegates, so the item itself stores
        /// no result.
        /// </summary>
        private readonly Action<DeploymentResult> _setDeploymentResults;
        private readonly Func<DeploymentResult> _getDeploymentResults;

        public ITypedItem Item { get; private set; }

        /// <summary>
        /// A live Item's Id always wins; the stored _id is used only when the item was built from
        /// an Id alone.
        /// </summary>
        public uint Id
        {
            get
            {
                if (Item != null)
                {
                    return Item.Id;
                }
                return _id;
            }
            private set
            {
                _id = value;
            }
        }

        public DeploymentResult DeploymentResult
        {
            get
            {
                return _getDeploymentResults();
            }
            set
            {
                _setDeploymentResults(value);
            }
        }

        public ISupportDeployment Service { get; private set; }

        /// <summary>
        /// Builds an Id-only item with no Item, Service or result delegates; plan deserialization
        /// creates items this way.
        /// </summary>
        public DeploymentItem(uint id)
        {
            Id = id;
        }

        public DeploymentItem(ITypedItem item, ISupportDeployment service, Action<DeploymentResult> setDeploymentResults, Func<DeploymentResult> getDeploymentResults)
        {
            Item = item;
            Service = service;
            _getDeploymentResults = getDeploymentResults;
            _setDeploymentResults = setDeploymentResults;
        }

        public void SetDeploymentResult(DeploymentResultStatus resultType)
        {
            SetDeploymentResult(resultType, null, null);
        }

        public void SetDeploymentResult(DeploymentResultStatus resultType, string message)
        {
            SetDeploymentResult(resultType, message, null);
        }

        /// <summary>
        /// The result is tagged with Item.Id, so this needs an item built with the typed-item
        /// constructor.
        /// </summary>
        public void SetDeploymentResult(DeploymentResultStatus resultType, string message, Exception exception)
        {
            DeploymentResult = new DeploymentResult(Item.Id, resultType, message, exception);
        }

        /// <summary>
        /// Restores only the Id written by GetObjectData under "ItemId"; Item and Service stay
        /// null.
        /// </summary>
        public DeploymentItem(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetUInt32("ItemId");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ItemId", Id);
        }
    }

    [Serializable]
    public class DeploymentPlan : ReadOnlyCollection<DeploymentStep>, ISerializable
    {
        /// <summary>
        /// Suffix on every serialization key. It stays 0, the suffix the constructor reads.
        /// </summary>
        private const int _baseVersion = 0;
        private List<DeploymentItem> _items = new List<DeploymentItem>();
        private List<DeploymentStep> _steps = new List<DeploymentStep>();

        public DeploymentPlan(List<DeploymentStep> deploymentSteps) : base(deploymentSteps)
        {
            
        }

        public DeploymentPlan()
            : base(new List<DeploymentStep>())
        {
        }

        /// <summary>
        /// Wraps the sequence directly when it is already an IList, so later changes to that list
        /// show through the plan; other sequences are copied.
        /// </summary>
        public DeploymentPlan(IModel model, IQueryContext queryContext, IEnumerable<DeploymentStep> deploymentSteps) : base(deploymentSteps as IList<DeploymentStep> ?? deploymentSteps.ToList())
        {
            Model = model;
            QueryContext = queryContext;
        }

        public IModel Model { get; private set; }
        public IQueryContext QueryContext { get; private set; }

        /// <summary>
        /// With no members in the info the plan stays empty.
        /// </summary>
        public DeploymentPlan(SerializationInfo info, StreamingContext context) : base(new List<DeploymentStep>())
        {
            if (info.MemberCount > 0)
            {
                // Keys join a name, indexes and _baseVersion with '+': the step count is
                // "DeploymentPlanCount+0", and item 2 of step 1 is "DeploymentItem+1+2+0".
                uint deploymentPlanCount = info.GetUInt32("DeploymentPlanCount+"+_baseVersion);

                for (int i = 0; i < deploymentPlanCount; i++)
                {                    
                    DeploymentStep baseDeploymentStep = (DeploymentStep)info.GetValue("DeploymentStep+"+i+"+"+_baseVersion, typeof(DeploymentStep));
                    uint deploymentStepCount = info.GetUInt32("DeploymentStepCount+" + i + "+" + _baseVersion);
                    List<DeploymentItem> innerDeploymentItems = new List<DeploymentItem>();

                    for (int j = 0; j < deploymentStepCount; j++)
                    {                        
                        DeploymentItem deploymentItem = new DeploymentItem(info.GetUInt32("DeploymentItem+" + i + "+" + j + "+" + _baseVersion));                        
                        innerDeploymentItems.Add(deploymentItem);
                    }

                    // Only the step type is kept from the deserialized step; its items are
                    // replaced by the Id-only items read above.
                    DeploymentStep innerDeploymentStep = new DeploymentStep(baseDeploymentStep.DeploymentStepType, innerDeploymentItems);
                    // Items is the List passed to the base constructor, so adding here works even
                    // though callers see a read-only collection.
                    Items.Add(innerDeploymentStep);
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (this != null)
            {
                // Count is the number of steps; each step's own Count is its number of items.
                uint deploymentPlanCount = (uint)Count;
                info.AddValue("DeploymentPlanCount+" + _baseVersion, deploymentPlanCount);

                for(int i = 0; i < deploymentPlanCount; i++)
                {
                    info.AddValue("DeploymentStepBase+" + i + "+" + _baseVersion, this[i], typeof(DeploymentStep));
                    DeploymentStep innerDeploymentSteps = Items[i];
                    
                    uint deploymentStepCount = (uint)innerDeploymentSteps.Count;
                    info.AddValue("DeploymentStepCount+" + i + "+" + _baseVersion, deploymentStepCount);
                    
                    info.AddValue("DeploymentStep+" + i + "+" + _baseVersion, innerDeploymentSteps);
                    
                    for (int j = 0; j < deploymentStepCount; j++)
                    {
                        DeploymentItem innerDeploymentItem = innerDeploymentSteps[j];
                        // Only the Id is written for each item, which is all the deserializing
                        // constructor reads back.
                        info.AddValue("DeploymentItem+" + i + "+" + j + "+" + _baseVersion, innerDeploymentItem.Id);
                    }
                }
            }
        }
    }

    [Serializable]
    public class DeploymentStep : ReadOnlyCollection<DeploymentItem>
    {
        public DeploymentStep()
            : base(new List<DeploymentItem>())
        {
        }

        public DeploymentStepType DeploymentStepType { get; private set; }

        /// <summary>
        /// Same wrap-or-copy rule as the plan: an IList of items is wrapped as is, and any other
        /// sequence is copied.
        /// </summary>
        public DeploymentStep(DeploymentStepType deploymentStepType, IEnumerable<DeploymentItem> typedItems) : base(typedItems as IList<DeploymentItem> ?? typedItems.ToList())
        {
            DeploymentStepType = deploymentStepType;
        }
    }
}
