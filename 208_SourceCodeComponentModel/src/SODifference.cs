/*
 * Describes one difference found when comparing a service object in a package with one on a
 * target. It records the kind of difference, the side it is reported for and display info for
 * either side. Each constructor fills a different subset of this state for its kind. Item and
 * Reason derive the affected object's name and a message from that state, so they depend on the
 * right info being set. Serialization stores only the kind, the side and the two display infos.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Holds the information on the service object such as name and type
    /// </summary>
    [Serializable]
    public class ServiceObjectDisplayInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class ServiceObjectDifference
    {
        private String _item;
        private Exception _smartBrokerException;

        /// <summary>
        /// Sets only the kind; SourceOfError keeps its default, Package, and both infos stay null
        /// until assigned.
        /// </summary>
        public ServiceObjectDifference(Difference typeOfDifference)
        {
            this.TypeOfDifference = typeOfDifference;
        }

        /// <summary>
        /// Broker failures are always reported for the target; the object name is kept as given and
        /// the exception's message becomes Reason.
        /// </summary>
        public ServiceObjectDifference(String targetServiceObject, Exception brokerException)
        {
            this.SourceOfError = Source.Target;
            this._item = targetServiceObject;
            this.TypeOfDifference = Difference.SmartBrokerException;
            this._smartBrokerException = brokerException;
        }

        /// <summary>
        /// Item returns this stored name only for TypeNotSupported and SmartBrokerException; for
        /// any other kind it reads the name from the display info instead.
        /// </summary>
        public ServiceObjectDifference(String targetServiceObject, Difference typeOfDifference): this(typeOfDifference)
        {
            this._item = targetServiceObject;
        }

        /// <summary>
        /// For kinds that compare both sides, such as ObjectType, whose Reason formats names and
        /// types from both infos.
        /// </summary>
        public ServiceObjectDifference(ServiceObjectDisplayInfo sourceInfo, ServiceObjectDisplayInfo targetInfo, Difference typeOfDifference): this(typeOfDifference)
        {
            this.SourceOfError = Source.Target;
            this.SourceInfo = sourceInfo;
            this.TargetInfo = targetInfo;
        }

        /// <summary>
        /// The info is stored on the side opposite the named source: Package fills TargetInfo and
        /// Target fills SourceInfo, which is what Item and Reason read for each source.
        /// </summary>
        public ServiceObjectDifference(Source source, ServiceObjectDisplayInfo info, Difference typeOfDifference): this(typeOfDifference)
        {
            this.SourceOfError = source;
            switch(this.SourceOfError)
            {
                case Source.Package:
                    this.TargetInfo = info;
                    break;
                case Source.Target:
                    this.SourceInfo = info;
                    break;
            }
        }

        #region PROPERTIES - PUBLIC
        /// <summary>
        /// Display info of the service object in source
        /// </summary>
        public ServiceObjectDisplayInfo SourceInfo { get; set; }

        /// <summary>
        /// Display info of the service object in target
        /// </summary>
        public ServiceObjectDisplayInfo TargetInfo { get; set; }

        public Source SourceOfError { get; private set; }

        public Difference TypeOfDifference { get; private set; }

        public String Item 
        { 
            get 
            {
                // For every other kind the name comes from TargetInfo when the source is Package
                // and from SourceInfo when it is Target, and is cached in _item; that info must be
                // non-null.
                if (this.TypeOfDifference != Difference.TypeNotSupported && this.TypeOfDifference != Difference.SmartBrokerException)
                {
                    switch (this.SourceOfError)
                    {
                        case Source.Package:
                            this._item = this.TargetInfo.Name;
                            break;
                        case Source.Target:
                            this._item = this.SourceInfo.Name;
                            break;
                    }
                }
                return this._item;
            }
        }

        public String Reason
        {
            get
            {
                // Type comparisons pass four arguments in the order target name, target type,
                // source name, source type. Missing-property and missing-method messages use one
                // name, chosen by SourceOfError as in Item. Every declared kind has a case, so the
                // empty default only applies to values outside the enum.
                switch (this.TypeOfDifference)
                {
                    case Difference.TypeNotSupported:
                        return Resources.SODNotSupported;
                    case Difference.ObjectType:
                        return String.Format(Resources.SODDifferentType, this.TargetInfo.Name, this.TargetInfo.Type, this.SourceInfo.Name, this.SourceInfo.Type);
                    case Difference.PropertyTypeDifferent:
                        return String.Format(Resources.SODDifferentPropType, this.TargetInfo.Name, this.TargetInfo.Type, this.SourceInfo.Name, this.SourceInfo.Type);
                    case Difference.MethodTypeDifferent:
                        return String.Format(Resources.SODDifferentMethType, this.TargetInfo.Name, this.TargetInfo.Type, this.SourceInfo.Name, this.SourceInfo.Type);
                    case Difference.PropertyMissing:
                        if (this.SourceOfError == Source.Package)
                            return String.Format(Resources.SODPropMissPackage, TargetInfo.Name);
                        else
                            return String.Format(Resources.SODPropMissTarget, SourceInfo.Name);
                    case Difference.MethodMissing:
                        if (this.SourceOfError == Source.Package)
                            return String.Format(Resources.SODMethMissSource, TargetInfo.Name);
                        else
                            return String.Format(Resources.SODMethMissTarget, SourceInfo.Name);
                    case Difference.SmartBrokerException:
                        return _smartBrokerException.Message;
                    default:
                        return String.Empty;
                }
            }
        }
        #endregion

        #region ISERIALIZABLE IMPLEMENTATION

        /// <summary>
        /// _item and the broker exception are not written, so an object rebuilt from these values
        /// has neither.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TypeOfDifference", this.TypeOfDifference);
            info.AddValue("SourceOfServiceObject", this.SourceOfError);
            info.AddValue("SourceInfo", this.SourceInfo);
            info.AddValue("TargetInfo", this.TargetInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceObjectDifference"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ServiceObjectDifference(SerializationInfo info, StreamingContext context)
        {
            // Entries are matched by name and unknown ones are ignored, so any missing entry
            // leaves that member at its default.
            SerializationInfoEnumerator e = info.GetEnumerator();

            while (e.MoveNext())
            {
                SerializationEntry entry = e.Current;
                if (entry.Name == "TypeOfDifference")
                    this.TypeOfDifference = (Difference)entry.Value;
                else if (entry.Name == "SourceOfServiceObject")
                    this.SourceOfError = (Source)entry.Value;
                else if (entry.Name == "SourceInfo")
                    this.SourceInfo = (ServiceObjectDisplayInfo)entry.Value;
                else if (entry.Name == "TargetInfo")
                    this.TargetInfo = (ServiceObjectDisplayInfo)entry.Value;
            }
        }

        /// <summary>
        /// Difference between package and target
        /// </summary>
        public enum Difference { TypeNotSupported, ObjectType, PropertyTypeDifferent, MethodTypeDifferent, PropertyMissing, MethodMissing, SmartBrokerException };

        /// <summary>
        /// Service object is either in package or target
        /// </summary>
        public enum Source { Package, Target };

        #endregion
    }
}
