/*
 * Exception for claims failures that can carry a list of ClaimsCollectionData and render that list
 * as XML through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class ClaimsException : Exception 
    {
        #region variables
        /// <summary>
        /// Backing store for ClaimsCollectionDataList; stays null until it is read or set.
        /// </summary>
        private List<ClaimsCollectionData> claimsCollectionDataList;
        #endregion

        #region Constructors
        public ClaimsException() 
        {
        }

        public ClaimsException(string message)
            : base(message)
        { 
        }

        public ClaimsException(string message, Exception innerException)
            : base(message, innerException)
        { 
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created on first read, so callers can add to it without a null check; setting null makes
        /// the next read return a fresh empty list.
        /// </summary>
        public List<ClaimsCollectionData> ClaimsCollectionDataList
        {
            get
            {
                if (claimsCollectionDataList == null)
                {
                    claimsCollectionDataList = new List<ClaimsCollectionData>();
                }
                return claimsCollectionDataList;
            }
            set
            {
                claimsCollectionDataList = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Serializes the backing field rather than the property, so calling this never creates the
        /// list.
        /// </summary>
        public string ClaimsCollectionDataListToXml()
        {
            string xml = "";
            XmlSerializer serializer = new XmlSerializer(typeof(List<ClaimsCollectionData>));
            using (StringWriter swriter = new StringWriter())
            {
                using (XmlWriter xwriter = XmlWriter.Create(swriter))
                {
                    serializer.Serialize(xwriter, claimsCollectionDataList);
                    xml = swriter.ToString();
                }
            }
            return xml;
        }
        #endregion
    }
}
