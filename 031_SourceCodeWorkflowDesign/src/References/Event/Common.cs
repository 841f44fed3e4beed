/*
 * Turns any serializable object into a Base64 string and back, using BinaryFormatter over an
 * in-memory stream. The two public methods are the entry points. Base64Encode serialises and then
 * encodes, and Base64Decode decodes and then deserialises, so the string one produces is the input
 * the other expects.
 */
using System;
using SourceCode.ProjectSystem;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.Workflow.Design.References.Event
{
    public static class Common
    {
        #region methods
        /// <summary>
        /// Deserialises the whole buffer as a single object graph. The stream is disposed even when
        /// deserialisation throws, and the exception propagates to the caller.
        /// </summary>
        private static object ByteArrayToObject(byte[] buffer)
        {
            object returnObj = null;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (MemoryStream ms = new System.IO.MemoryStream(buffer))
            {
                try
                {
                    returnObj = bf.Deserialize(ms);
                }
                catch (Exception xx)
                {
                    throw xx;
                }
            }
            return returnObj;
        }

        /// <summary>
        /// The object and everything it references must be serializable, otherwise Serialize
        /// throws. The bytes are taken with ToArray before the stream is disposed.
        /// </summary>
        private static byte[] ObjectToByteArray(object obj)
        {
            byte[] returnBytes = null;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (MemoryStream ms = new System.IO.MemoryStream())
            {
                try
                {
                    bf.Serialize(ms, obj);
                    returnBytes = ms.ToArray();
                }
                catch (Exception xx)
                {
                    throw xx;
                }
            }
            return returnBytes;
        }

        public static string Base64Encode(object obj)
        {
            string retVal = String.Empty;
            try
            {
                // A null object yields an empty string instead of serialised bytes.
                if (obj != null)
                {
                    retVal = Convert.ToBase64String(ObjectToByteArray(obj));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        public static object Base64Decode(string base64)
        {
            object rObj = null;
            try
            {
                // Null or empty input yields null. Malformed Base64 makes Convert.FromBase64String
                // throw a FormatException, which propagates to the caller.
                if (!string.IsNullOrEmpty(base64))
                {
                    rObj = ByteArrayToObject(Convert.FromBase64String(base64));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return rObj;
        }
        #endregion
    }
}
