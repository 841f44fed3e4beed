/*
 * Declares the REST calls for files, folders, search and storage. Each call returns the raw
 * RestSharp response, and the caller checks its status code. The With and Include methods return
 * the client itself, so options are chained before the request. Search in ServiceServiceObject,
 * for example, chains WithPageNumber and WithPageSize before calling Search.
 */
using Newtonsoft.Json.Linq;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    public interface ICloudElementsClient
    {
        // Files
        IRestResponse DeleteFiles(string filePath);
        IRestResponse GetFilesMetadata(string filePath);
        IRestResponse PatchFilesMetadata(string sourceFqn, string destFqn, JArray tags);
        /// <summary>
        /// chunkedUpload is nullable, so a caller can leave the choice unset.
        /// </summary>
        IRestResponse UploadFile(string filePath, byte[] file, bool? chunkedUpload = null);
        IRestResponse CopyFile(string sourceFqn, string destFqn);

        // Folders
        IRestResponse GetFolderMetadata(string filePath);
        IRestResponse CreateFolder(string filePath);
        IRestResponse CopyFolder(string sourcePath, string destPath);
        IRestResponse PatchFoldersMetadata(string sourcePath, string destPath, JArray tags);
        IRestResponse DownloadFile(string filePath);
        IRestResponse GetFolderContents(string folderPath);
        /// <summary>
        /// These four return ICloudElementsClient so they can be chained.
        /// </summary>
        ICloudElementsClient IncludeIsoDates(bool isoDates);
        ICloudElementsClient IncludeFetchTags(bool fetchTags);
        ICloudElementsClient WithPageSize(int pageSize);
        ICloudElementsClient WithPageNumber(int pageNumber);
        IRestResponse DeleteFolder(string folderPath);

        // Services
        IRestResponse Search(string path, string keywords);
        IRestResponse GetStorage();

        IRestResponse HandleErrorMessages(IRestResponse response);
    }
}
