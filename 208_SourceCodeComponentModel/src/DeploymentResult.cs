/*
 * Holds the outcome of one deployment: a status, a message, an optional exception, a duration and
 * the numeric id of the item it concerns, and writes and reads these as named values for
 * serialization. DeploymentResults is an observable list of such results that also indexes them by
 * non-zero SourceId, so a second result for the same id is dropped. Each inserted result gets the
 * collection's container, which lets Source look up the item from the container's model on first
 * read. Removing a result clears its container and its index entry.
 */
namespace SourceCode.ComponentModel
{
	using System;
	using System.Text;
	using System.Runtime.Serialization;
	using System.Collections.Generic;
	using SourceCode.Runtime.Serialization;
	using System.Diagnostics;

	/// <summary>
	/// Encapsulated result of the <see cref="IModelService.Deploy"/> operation.
	/// </summary>
	[Serializable]
    public class DeploymentResult : ISerializable
    {
        /// <summary>
        /// Set by DeploymentResults when the result is inserted and cleared when it is removed;
        /// without it Source cannot resolve the item.
        /// </summary>
        IModelContainer _container;
        /// <summary>
        /// Cached item resolved from _sourceId, dropped whenever SourceId changes.
        /// </summary>
        INamedItem _source;
        /// <summary>
        /// Zero means the result refers to no item.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        uint _sourceId;

        /// <summary>
        /// Gives text such as "null: Result=" followed by the status name when there is no source
        /// and the message is empty; a non-empty message is appended after another ": ".
        /// </summary>
        internal virtual string DebuggerDisplay
        {
            get
            {
                StringBuilder display = new StringBuilder();

                display.AppendFormat("{0}: ", Source != null ? Source.Name : "null");
                display.AppendFormat("Result={0}", Result);

                if (!string.IsNullOrEmpty(Message))
                    display.AppendFormat(": {0}", Message);

                return display.ToString();
            }
        }

        #region Constructors

        public DeploymentResult(DeploymentResultStatus resultType, string message, Exception exception)
            : this() 
        {
            Result = resultType;
            Message = message;
            Exception = exception;
        }
        /// <summary>
        /// The id is set only after the chained constructor has stored status, message and
        /// exception.
        /// </summary>
        public DeploymentResult(uint sourceId, DeploymentResultStatus resultType, string message, Exception exception)
            : this(resultType, message, exception)
        {
            this._sourceId = sourceId;
        }
        public DeploymentResult(DeploymentResultStatus resultType)
            : this(resultType, string.Empty, null)
        {
        }
        public DeploymentResult(DeploymentResultStatus resultType, string message)
            : this(resultType, message, null)
        {
        }
        public DeploymentResult(uint sourceId, DeploymentResultStatus resultType, string message)
            : this(sourceId, resultType, message, null)
        {
        }
        /// <summary>
        /// Reads back the keys GetObjectData writes. The container is not stored, so Source stays
        /// null until the result is inserted into a DeploymentResults that has one.
        /// </summary>
        protected DeploymentResult(SerializationInfo info, StreamingContext context)
        {
            this.Result = (DeploymentResultStatus)info.GetInt32("Result");
            this.Message = info.GetString("Message");
            this.Exception = (Exception)info.GetValue("Exception", typeof(Exception));
            this._sourceId = info.GetUInt32("SourceId");
            // Duration travels as the text of TimeSpan.ToString, which TimeSpan.Parse accepts.
            this.Duration = TimeSpan.Parse(info.GetString("Duration"));
        }

        // cannot be inherited any longer due to container stuff

        internal DeploymentResult() { }

        #endregion

        #region Public properties

        public INamedItem Source
        {
            get
            {
                // Looks up only when an id is set, nothing is cached and a container is attached;
                // a lookup that yields null is retried on the next read.
                if (this._sourceId != 0 && this._source == null && this._container != null)
                    this._source = this._container.Model.GetModelItem<INamedItem>(this._sourceId);
                return this._source;
            }
        }
        public uint SourceId
        {
            get { return this._sourceId; }
            set
            {
                // Assigning the same id keeps the cached item; a new id forces the next Source
                // read to look it up again.
                if (this._sourceId != value)
                {
                    this._sourceId = value;
                    this._source = null;
                }
            }
        }
        public string Message { get; set; }
        /// <summary>
        /// Duration for the deployment occurrence.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public DeploymentResultStatus Result { get; internal set; }
        public Exception Exception { get; internal set; }

        internal IModelContainer Container
        {
            get { return this._container; }
            set { this._container = value; }
        }

        #endregion

        #region ISerializable Members
        /// <summary>
        /// Result is stored as an Int32 and Duration as a string, matching the reads in the
        /// serialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Result", (Int32)this.Result);
            info.AddValue("Message", this.Message);
            info.AddValue("Exception", this.Exception);
            info.AddValue("SourceId", this._sourceId);
            info.AddValue("Duration", this.Duration.ToString());
        }
        #endregion
    }

	/// <summary>
	/// Every insert, removal and clear locks on the collection itself and keeps the id index in
	/// step with the list.
	/// </summary>
	[Serializable]
    public class DeploymentResults : System.Collections.ObjectModel.ObservableCollection<DeploymentResult>, System.Collections.Generic.IList<DeploymentResult>, IDeploymentResults, ISerializable{
        IModelContainer _container;
        /// <summary>
        /// Index of results by SourceId used to reject duplicates; results with id 0 are never
        /// entered.
        /// </summary>
        Dictionary<uint, DeploymentResult> _results;

        #region Constructors
        public DeploymentResults()
		{
            this._results = new Dictionary<uint, DeploymentResult>();
		}
        /// <summary>
        /// A container is required here; the parameterless form leaves it null, so inserted results
        /// cannot resolve Source.
        /// </summary>
        public DeploymentResults(IModelContainer container) : this()
        {
            if (container == null)
                throw new ArgumentNullException("container");

            this._container = container;
        }
        /// <summary>
        /// Only entries whose names parse as integers are taken as items, in the order the
        /// enumerator yields them; each goes through Add, so duplicate ids are dropped again.
        /// </summary>
        protected DeploymentResults(SerializationInfo info, StreamingContext context)
            : this()
        {
            SerializationInfoEnumerator entries = info.GetEnumerator();
            while (entries.MoveNext())
            {
                SerializationEntry entry = entries.Current;
                int itemIndex = 0;
                if (int.TryParse(entry.Name, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out itemIndex))
                    this.Add((DeploymentResult)entry.Value);
            }
        }
        #endregion

        #region Specialization methods
        protected override void ClearItems()
        {
            lock (this)
            {
                _results.Clear();
                
                base.ClearItems();
            }
        }
        protected override void InsertItem(int index, DeploymentResult item)
        {
            lock (this)
            {
                // A second result with the same non-zero SourceId is silently dropped, and no change
                // notification is raised for it.
                if (item.SourceId != 0 && this._results.ContainsKey(item.SourceId))
                    return;
                // Results with id 0 skip the index, so any number of them can be held.
                if (item.SourceId != 0)
                    this._results.Add(item.SourceId, (DeploymentResult)item);
                ((DeploymentResult)item).Container = this._container;
                base.InsertItem(index, item);
            }
        }
        /// <summary>
        /// Removing a result frees its id, so another result with that id can be added later; for
        /// id 0 the index removal finds nothing.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                DeploymentResult result = this[index];
                this._results.Remove(result.SourceId);
                result.Container = null;
                base.RemoveItem(index);
            }
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// Each item is written under its list position as the name, such as "0" and "1", which the
        /// serialization constructor recognizes by parsing.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationInfoBuilder.Build(info, x =>
            {
                for (int i = 0; i < this.Count; i++)
                    x.AddValue(i.ToString(), this[i]);
            });
        }
        #endregion
    }
}
