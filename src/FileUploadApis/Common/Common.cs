/*
 * Shared types for the upload API: a file category with an extension-based classifier, conversion
 * of an uploaded form file into a new entity, the stored entity, the response model, and request
 * models for single and multiple uploads.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.Common
{
    public enum FileTypeEnum
    {
        Other,
        Image
    }

    public static class FileExtensions
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        public static FileTypeEnum GetFileType(this string fileName) =>
            ImageExtensions.Contains(Path.GetExtension(fileName).ToLower()) ? FileTypeEnum.Image : FileTypeEnum.Other;

        /// <summary>
        /// Every call gets a fresh Guid. The user is ignored, and FileUrl stays null until storage
        /// sets it.
        /// </summary>
        public static FileEntity ConvertIFormFileToFileEntity(this IFormFile file, Guid applicationId, RequestUser user) =>
            new FileEntity { Id = Guid.NewGuid(), ApplicationId = applicationId, FileName = file.FileName };
    }
}

namespace GALREVAN.FileManagementService.Entities
{
    public class FileEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Holds the relative storage path, not a full URL. GenerateUrl adds the base.
        /// </summary>
        public string FileUrl { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Models
{
    public class FileResponseModel
    {
        public Guid Id { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Apis.Models
{
    public class UploadFileSimpleRequestModel
    {
        public Guid? Id { get; set; }
        public IFormFile File { get; set; }
    }

    public class UploadFilesSimpleRequestModel
    {
        public List<IFormFile> File { get; set; }
    }
}
