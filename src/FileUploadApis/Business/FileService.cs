/*
 * Keeps file metadata in memory and file content on local disk. UploadAsync passes the upload
 * stream to the storage provider, puts the relative path it returns into FileUrl, and only then
 * registers the entity by Id. LocalStorageProvider both writes files and builds URLs by prefixing
 * a configured base to FileUrl, so GenerateUrl depends on a prior store having set FileUrl.
 * Permission means the user's application equals the requested one.
 */
using System.Collections.Concurrent;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.StorageProviders.Business;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.Business
{
    public interface IFileService
    {
        Task<FileEntity> UploadAsync(Guid applicationId, FileEntity file, IFormFile content, RequestUser user);
        Task<FileEntity> FindAsync(Guid applicationId, Guid id);
        Task PatchUpdateAsync(Guid applicationId, Guid id, FileEntity file, RequestUser user);
    }

    public class FileService(IStorageProvider storageProvider) : IFileService
    {
        /// <summary>
        /// Keyed by file Id, so a second upload with the same Id replaces the first. With the
        /// singleton registration, entries last until the process stops.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, FileEntity> _files = new();

        public async Task<FileEntity> UploadAsync(Guid applicationId, FileEntity file, IFormFile content, RequestUser user)
        {
            // If storing throws, the entity is never added to the dictionary.
            file.FileUrl = await storageProvider.StoreContentAsync(file, content.OpenReadStream(), user);
            _files[file.Id] = file;
            return file;
        }

        public Task<FileEntity> FindAsync(Guid applicationId, Guid id) =>
            Task.FromResult(_files.TryGetValue(id, out var file) && file.ApplicationId == applicationId ? file : null);

        /// <summary>
        /// applicationId and user are not consulted. The entry under id is added or replaced with
        /// the given entity as is.
        /// </summary>
        public Task PatchUpdateAsync(Guid applicationId, Guid id, FileEntity file, RequestUser user) => Task.FromResult(_files[id] = file);
    }

    public interface IFileValidator
    {
        Task ValidFile(IFormFile file);
    }

    public class FileValidator : IFileValidator
    {
        public Task ValidFile(IFormFile file) =>
            file == null || file.Length == 0 ? throw new ArgumentException("UploadFileIsEmpty") : Task.CompletedTask;
    }

    public interface IFileUrlGenerator
    {
        string GenerateUrl(FileEntity file);
    }
}

namespace GALREVAN.FileManagementService.Business.Permissions
{
    public interface IPermissionValidatorResolver
    {
        bool IsValid(RequestUser user, Guid applicationId);
    }

    public class PermissionValidatorResolver : IPermissionValidatorResolver
    {
        public bool IsValid(RequestUser user, Guid applicationId) => user.ApplicationId == applicationId;
    }
}

namespace GALREVAN.FileManagementService.StorageProviders.Business
{
    public interface IStorageProvider
    {
        Task<string> StoreContentAsync(FileEntity file, Stream content, RequestUser user);
    }

    public class LocalStorageProvider(IConfiguration configuration) : IStorageProvider, GALREVAN.FileManagementService.Business.IFileUrlGenerator
    {
        public async Task<string> StoreContentAsync(FileEntity file, Stream content, RequestUser user)
        {
            // For application A, id B and name "photo.JPG", the path is "A/B.JPG". The extension's
            // case is kept, and a name without an extension gives "A/B".
            var relativePath = $"{file.ApplicationId}/{file.Id}{Path.GetExtension(file.FileName)}";
            var fullPath = Path.Combine(configuration["StoragePath"], relativePath);
            // Creates the per-application folder on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            // File.Create overwrites any existing file at this path.
            using var stream = File.Create(fullPath);
            await content.CopyToAsync(stream);
            return relativePath;
        }

        /// <summary>
        /// Plain concatenation, so the configured base must end with a separator. For example, a
        /// base ending in "/files/" plus "A/B.png".
        /// </summary>
        public string GenerateUrl(FileEntity file) => configuration["FileBaseUrl"] + file.FileUrl;
    }
}
