using System;
using System.Linq;
using Microsoft.Office.Word.Server.Service;
using Microsoft.Office.Word.Server.Conversions;
using SourceCode.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    ///<summary>
    ///<para>K2SPWordConversionFunctions contains the various Convert Word to PDF functions that can be used by a SmartObject Method.</para>
    /// <para>The SourceCode.SharePoint.WebService.K2SPFunctions.K2SPWordConversionFunctions class contains all the functions that need to be accessed to execute the SmartObject Methods related to the Convert Word To PDF Server function of the SourceCode SharePoint Extensions.</para> 
    ///</summary>
    public class K2SPWordConversionFunctions
    {
        ///<summary>
        ///Convert a specified Word document to a output format, the output format can be any one of the following SaveFormat Enumerations: PDF, RTF
        ///</summary>
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the conversion job.</param>
        ///<param name="sourceSiteUrl">URL of the source site.</param>
        ///<param name="sourceLibrary">Name of the source library.</param>
        ///<param name="sourceFolder">Name of the folder in which the Word document currently resides.</param>
        ///<param name="sourceFileName">Name of the Word document containing the file extension.</param>
        ///<param name="destinationSiteUrl">URL of the destination site.</param>
        ///<param name="destinationLibrary">Name of the destination library.</param>
        ///<param name="destinationFolder">Name of the folder in which to save the destination file.</param>
        ///<param name="destinationFileName">Name of the pdf file to create containing the file extension.</param>
        ///<param name="updateFields">Boolean flag whether to update the fields of the Word document or not.</param>
        ///<param name="saveAsType">The output format to save the Word document as.</param>
        public static void ConvertDocument(SPObject spObject, string sourceSiteUrl, string sourceLibrary, string sourceFolder, string sourceFileName, string destinationSiteUrl, string destinationLibrary, string destinationFolder, string destinationFileName, bool updateFields, string saveAsType)
        {
            // The destination URL is built from the caller's spObject, but the source folder is
            // resolved through a separate site opened on sourceSiteUrl, so source and destination
            // may be on different sites.
            string destinationUrl = Shared.CombineWebPaths(destinationSiteUrl, Shared.GetFileUrl(spObject, destinationLibrary, destinationFolder, destinationFileName));
            string sourceUrl=null;
            // Disposing newsp is expected to release the SPSite and SPWeb opened here before the
            // conversion is queued.
            using (var newsp = new SPObject())
            {
                newsp.SPSite = new SPSite(sourceSiteUrl);
                newsp.SPWeb = newsp.SPSite.OpenWeb();
                sourceUrl = Shared.CombineWebPaths(sourceSiteUrl , Shared.GetListFolder(newsp, sourceLibrary, sourceFolder).Url, sourceFileName);
            }
            ConvertDocument(spObject, sourceUrl, destinationUrl, updateFields,saveAsType);
        }       
        

        ///<summary>
        ///Convert a specified Word document to a output format, the output format can be any one of the following SaveFormat Enumerations: PDF, RTF
        ///</summary>
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the conversion job.</param>
        ///<param name="sourceUrl">Source URL of the Word document.</param>
        ///<param name="destinationUrl">Destination URL of the file we are creating.</param>
        ///<param name="updateFields">Boolean flag whether to update the fields of the Word document or not.</param>
        ///<param name="saveAsType">The output format to save the Word document as.</param>
        public static void ConvertDocument(SPObject spObject, string sourceUrl, string destinationUrl, bool updateFields, string saveAsType)
        {
            // Create the conversion job
            if (spObject == null)
                throw new ArgumentNullException(SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPWordConversionFunctions").Replace("{1}", "ConvertDocument" ));

            // GetConversionJob throws when no Word service or service application exists, so a
            // null job is only a fallback path.
            ConversionJob job = GetConversionJob(spObject.SPWeb);
            if (job != null)
            {
                job.Settings.UpdateFields = updateFields;
                try
                {
                    // Enum.Parse is case-sensitive, so "PDF" parses but "pdf" fails and produces
                    // the resource error message instead.
                    job.Settings.OutputFormat = (SaveFormat)Enum.Parse(typeof(SaveFormat), saveAsType);
                }
                catch //if we cannot parse the saveformat then we should throw an error...
                { throw new Exception(string.Format(Resources.K2SPWordConversionsResources.errorCannotParseSaveFormatString, saveAsType)); }
                SPSite sourceSite=null;
                try
                {
                    // Throws if sourceUrl does not resolve to a site, which happens before
                    // anything is added to the job.
                    sourceSite = new SPSite(sourceUrl);
                    using (SPWeb sourceWeb = sourceSite.OpenWeb())
                        sourceWeb.GetFile(sourceUrl);
                    job.AddFile(sourceUrl, destinationUrl);
                    // Start only queues the job with Word Automation Services; conversion happens
                    // asynchronously, so the output file may not exist when this method returns.
                    job.Start();
                }
                finally
                {
                    // The site opened from the source URL is closed and disposed even when adding
                    // or starting the job throws.
                    if (sourceSite!=null)
                        {
                            sourceSite.Close();
                            sourceSite.Dispose(); 
                        }
                    
                }
                
            }
            else
            {
                throw new Exception(Resources.K2SPWordConversionsResources.errorJobNotCreated);
            }
        }

        


        ///<summary>
        ///<para>Convert a specified Word document to a output format, the output format can be any one of the following SaveFormat Enumerations: PDF, RTF</para>
        ///<para><b>Note:</b> This function overload will convert all word documents found in the source folder Url specified to the destination url folder.</para>
        ///</summary>
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the conversion job.</param>
        ///<param name="sourceFolderUrl">Source Folder URL that contains the Word document(s) that we want to convert.</param>
        ///<param name="destinationFolderUrl">Destination Folder URL to save the file(s) to in the output format.</param>
        ///<param name="updateFields">Boolean flag whether to update the fields of the Word document or not.</param>
        ///<param name="saveAsType">The output format to save the Word document as.</param>
        public static void ConvertDocuments(SPObject spObject,string sourceFolderUrl, string destinationFolderUrl, bool updateFields, string saveAsType)
        {
            if (spObject == null)
                throw new ArgumentNullException(SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPWordConversionFunctions").Replace("{1}" ,"ConvertDocument"));

            // Settings and output format are applied before files are added, so every file queued
            // on this job shares them.
            ConversionJob job = GetConversionJob(spObject.SPWeb);
            if (job != null)
            {
                job.Settings.UpdateFields = updateFields;
                try
                {
                    job.Settings.OutputFormat = (SaveFormat)Enum.Parse(typeof(SaveFormat), saveAsType);
                }
                catch //if we cannot parse the saveformat then we should throw an error...
                { throw new Exception(string.Format(Resources.K2SPWordConversionsResources.errorCannotParseSaveFormatString, saveAsType)); }

                //Since this is a complete folder conversion we cannot specify the file types to use / Word Documents only can be added here :)
                SPFolder folder = spObject.SPWeb.GetFolder(sourceFolderUrl);
                SPFolder destFolder = spObject.SPWeb.GetFolder(destinationFolderUrl);
                // The false argument converts only the documents directly in the source folder,
                // not those in its subfolders.
                job.AddFolder(folder, destFolder, false);                
                job.Start();

            }
            else
            {
                throw new Exception(Resources.K2SPWordConversionsResources.errorJobNotCreated);
            }
        }
        ///<summary>
        ///Convert a specified Word document(s) to a output format, the output format can be any one of the following SaveFormat Enumerations: PDF, RTF
        ///</summary> 
        ///<param name="spObject">K2 for SharePoint object containing the SPWeb and SPSite objects that contain the conversion job.</param>
        ///<param name="sourceDestinationUrls">Source and Destination Urls as a string array</param>
        ///<param name="updateFields">Boolean flag whether to update the fields of the Word document or not.</param>
        ///<param name="saveAsType">The output format to save the Word document as.</param>
        public static void ConvertDocuments(SPObject spObject, string[][] sourceDestinationUrls, bool updateFields, string saveAsType)
        {
            if (spObject == null)
                throw new ArgumentNullException(SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}","K2SPWordConversionFunctions").Replace("{1}","ConvertDocument"));

            ConversionJob job = GetConversionJob(spObject.SPWeb);
            if (job != null)
            {
                job.Settings.UpdateFields = updateFields;
                try
                {
                    job.Settings.OutputFormat = (SaveFormat)Enum.Parse(typeof(SaveFormat), saveAsType);
                }
                catch //if we cannot parse the saveformat then we should throw an error...
                { throw new Exception(string.Format(Resources.K2SPWordConversionsResources.errorCannotParseSaveFormatString, saveAsType)); }
                // Each row is a source URL at index 0 followed by one or more destination URLs.
                // For example, {"a.docx","a.pdf","b.pdf"} queues two conversions of a.docx; a row
                // holding only a source queues nothing.
                for (int docs = 0; docs < sourceDestinationUrls.Length; docs++)
                {
                    for (int v = 1; v < sourceDestinationUrls[docs].Length; v++)
                    {
                        job.AddFile(sourceDestinationUrls[docs][0].ToString(), sourceDestinationUrls[docs][v].ToString());
                    }
                                          
                }
                // All pairs go into one job and are started together; an empty array still starts
                // a job with no files.
                job.Start();
            }
            else
            {
                throw new Exception(Resources.K2SPWordConversionsResources.errorJobNotCreated);
            }
        }

       
        /// <summary>
        /// Builds a job for the first Word Automation Services application in the farm, running as
        /// the current web user.
        /// </summary>
        private static ConversionJob GetConversionJob(SPWeb web)
        {
         SPSite site = web.Site;
                ConversionJob job = null;
             SPServiceCollection services = site.WebApplication.Farm.Services;
               
                // Find the word converter service 
                if (services != null)
                {
                    WordService convServ = null;
                    foreach (SPService service in services)
                    {
                        // Exact type comparison, so a class derived from WordService is not
                        // matched.
                        if (service.GetType() == typeof(WordService))
                        {
                            convServ = service as WordService;
                            break;
                        }
                    }

                    if (convServ != null)
                    {
                        // Only the first configured service application is used when several
                        // exist.
                        SPServiceApplication application = convServ.Applications.FirstOrDefault();

                        if (application != null)
                        {

                            job = new ConversionJob(application.Name);
                            // The job runs under the current user's token, so source and
                            // destination access follow that user's permissions.
                            job.UserToken = web.CurrentUser.UserToken;

                            // Define the settings for the job
                            job.Settings.AddThumbnail = true;

                        }
                        else
                        {
                            throw new Exception(Resources.K2SPWordConversionsResources.errorNoApplicationConfigured);
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.K2SPWordConversionsResources.errorNoWordServices);
                    }
                }
                else
                {
                    throw new Exception(Resources.K2SPWordConversionsResources.errorNoFarmServces);
                }
                return job;
        }
        
    }

      
}
