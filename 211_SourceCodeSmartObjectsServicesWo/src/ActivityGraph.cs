/*
 * Plain data holder for one point of the activity graph report: an activity, its process full
 * name, a duration and an instance count. ActivityGraphList fills it and rounds the report's
 * decimal Duration and InstanceCount values to whole numbers.
 */
using System;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public class ActivityGraph
    {
        private String _actName;
        private String _procFullName;
        /// <summary>
        /// A whole number produced by rounding the report's decimal value.
        /// </summary>
        private int _duration;
        private int _instanceCount;

        public String ActivityName     
        {
            get                         
            {
                return this._actName;
            }
            set
            {
                _actName = value;
            }
        }
        public String ProcessFullName   
        {
            get
            {
                return this._procFullName;
            }
            set
            {
                _procFullName = value;
            }
        }
        public int InstanceCount        
        {
            get
            {
                return this._instanceCount;
            }
            set
            {
                _instanceCount = value;
            }
        }
        public int Duration             
        {
            get
            {
                return this._duration;
            }
            set
            {
                _duration = value;
            }
        }
    }
}
