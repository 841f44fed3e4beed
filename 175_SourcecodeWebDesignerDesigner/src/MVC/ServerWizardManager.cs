/*
 * Holds the settings a server-hosted wizard opens with: URL, Silverlight XML, event XML, the
 * method and data field names, navigation parameters, page count, heading and size. Everything is
 * fixed at construction and exposed only through getters. The two constructors differ in where
 * values come from, in whether the event XML is preprocessed, and in the size and OverrideSize
 * they set.
 */
using System.Windows.Controls;
using System.Windows;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class ServerWizardManager
    {
        private string _dynamicMethodName;
        private string _finishParameter;
        private string _nextParameter;
        private string _previousParameter;
        /// <summary>
        /// Set to 1 by the explicit constructor; the activity constructor copies it from the
        /// activity.
        /// </summary>
        private int _pageCount;
        private string _heading;
        private string _url;
        private string _silverlightXml;
        private string _eventXml;
        private string _dataFieldName;
        private bool _preprocessEventXml;
        private double _requiredWidth;
        private double _requiredHeight;
        private bool _overrideSize;

        /// <summary>
        /// Settings for a one-page wizard given explicitly. There is no next or previous parameter,
        /// and the event XML is used as passed because _preprocessEventXml is false. The size is
        /// fixed at 523 by 269 and OverrideSize is true.
        /// </summary>
        public ServerWizardManager(string heading, string url, string eventXml, string dataFieldName, string dynamicMethodName, string finishParameter, string silverlightXml)
        {
            _overrideSize = true;
            _url = url;
            _silverlightXml = silverlightXml;
            _eventXml = eventXml;
            _dataFieldName = dataFieldName;
            _dynamicMethodName = dynamicMethodName;
            _finishParameter = finishParameter;
            _nextParameter = string.Empty;
            _previousParameter = string.Empty;
            _pageCount = 1;
            _heading = heading;
            _preprocessEventXml = false;
            _requiredWidth = 523;
            _requiredHeight = 269;
        }

        /// <summary>
        /// Settings taken from an activity's wizard properties. The method name is fixed to
        /// ExecuteDynamicFunction and the data field to EventData. The event XML is flagged for
        /// preprocessing, the size is 563 by 297, and OverrideSize is false.
        /// </summary>
        public ServerWizardManager(Activity activity)
        {
            _url = activity.WizardURL;
            _silverlightXml = activity.SilverlightWizardXml;
            _dynamicMethodName = "ExecuteDynamicFunction";
            _finishParameter = activity.WizardFinish;
            // The activity's page count is converted with an explicit int cast.
            _pageCount = (int)activity.WizardPageCount;
            _heading = activity.DisplayName;
            _nextParameter = activity.WizardNext;
            _previousParameter = activity.WizardPrevious;
            _eventXml = activity.WizardEventXml;
            _dataFieldName = "EventData";
            _preprocessEventXml = true;
            _requiredWidth = 563;
            _requiredHeight = 297;
            _overrideSize = false;
        }

        public bool OverrideSize
        {
            get
            {
                return _overrideSize;
            }
        }

        public double RequiredWidth
        {
            get
            {
                return _requiredWidth;
            }
        }

        public double RequiredHeight
        {
            get
            {
                return _requiredHeight;
            }
        }

        public bool PreprocessEventXml
        {
            get
            {
                return _preprocessEventXml;
            }
        }

        public string DynamicMethodName
        {
            get
            {
                return _dynamicMethodName;
            }
        }

        public string NextParameter
        {
            get
            {
                return _nextParameter;
            }
        }

        public string PreviousParameter
        {
            get
            {
                return _previousParameter;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        public string SilverlightXml
        {
            get
            {
                return _silverlightXml;
            }
        }

        public string EventXml
        {
            get
            {
                return _eventXml;
            }
        }

        public string DataFieldName
        {
            get
            {
                return _dataFieldName;
            }
        }

        public string FinishParameter
        {
            get
            {
                return _finishParameter;
            }
        }

        public int PageCount
        {
            get
            {
                return _pageCount;
            }
        }

        public string Heading
        {
            get
            {
                return _heading;
            }
        }
    }
}
