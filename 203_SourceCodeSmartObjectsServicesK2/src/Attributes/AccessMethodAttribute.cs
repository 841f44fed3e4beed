using System;

namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    /// <summary>
    /// Marks the method as callable on a broker
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AccessMethodAttribute : Attribute
    {
        /// <summary>
        /// Both fields are fixed at construction. Attribute instances are therefore immutable once
        /// reflection creates them.
        /// </summary>
        private readonly AuthorizationInfo _authorizationInfo;
        private readonly BrokerType _brokerType;

        /// <summary>
        ///     Mark a method as callable on the broker.
        /// </summary>
        /// <param name="brokerType"> Specifies the broker type of the attribute.</param>
        /// <param name="authorizationInfo"> Specifies authorization requirements for the service instance.</param>
        public AccessMethodAttribute(BrokerType brokerType, AuthorizationInfo authorizationInfo = AuthorizationInfo.ServerAdmin)
        {
            // AllowMultiple lets a method carry one attribute per broker type, each with its own
            // authorization requirement.
            this._brokerType = brokerType;
            // When no requirement is passed, it defaults to ServerAdmin, the first
            // AuthorizationInfo value. Leaving it out therefore asks for server administrator
            // rights.
            this._authorizationInfo = authorizationInfo;
        }

        /// <summary>
        /// Gets authorization requirements for the service instance
        /// </summary>
        public AuthorizationInfo AuthorizationInfo
        {
            get { return _authorizationInfo; }
        }

        /// <summary>
        /// Gets the broker type of the method
        /// </summary>
        public BrokerType BrokerType
        {
            get { return _brokerType; }
        }
    }
}
