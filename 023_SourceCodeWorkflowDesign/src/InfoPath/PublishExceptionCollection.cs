/*
 * A list of publish exceptions that also offers filtered views by severity level.
 */
using System;
using System.Collections.Generic;
namespace SourceCode.Workflow.Design.InfoPath
{
    public class PublishExceptionCollection : List<PublishException>
    {
        /// <summary>
        /// Each read builds a new list of the Error-level entries in insertion order. Changing the
        /// result does not change the collection, and the view must be read again after the
        /// collection changes.
        /// </summary>
        public List<PublishException> Errors
        {
            get
            {
                List<PublishException> exceptions = new List<PublishException>();

                foreach (PublishException pe in this)
                {
                    if (pe.PublishExceptionLevel.Equals(PublishExceptionLevel.Error))
                    {
                        exceptions.Add(pe);
                    }
                }

                return exceptions;
            }
        }

        /// <summary>
        /// Same filtering as Errors, for the Warning level.
        /// </summary>
        public List<PublishException> Warnings
        {
            get
            {
                List<PublishException> exceptions = new List<PublishException>();

                foreach (PublishException pe in this)
                {
                    if (pe.PublishExceptionLevel.Equals(PublishExceptionLevel.Warning))
                    {
                        exceptions.Add(pe);
                    }
                }

                return exceptions;
            }
        }

        /// <summary>
        /// Same filtering, for the Information level. An entry whose level is none of these three
        /// appears in no view.
        /// </summary>
        public List<PublishException> Information
        {
            get
            {
                List<PublishException> exceptions = new List<PublishException>();

                foreach (PublishException pe in this)
                {
                    if (pe.PublishExceptionLevel.Equals(PublishExceptionLevel.Information))
                    {
                        exceptions.Add(pe);
                    }
                }

                return exceptions;
            }
        }
    }
}
