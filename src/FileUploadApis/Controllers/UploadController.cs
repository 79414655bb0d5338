/*
 * Exposes versioned HTTP upload endpoints that take form files, check each one with the file
 * validator and store it, returning response models built by the base class. Every action runs
 * inside ExecuteFunction, which hands the lambda the calling user and an optional application id.
 * When no application id is given, the user's own application id is used. A new file goes through
 * the file service's upload path. When the request names an existing file id, the stored content
 * is overwritten through the storage provider and that record's metadata is patched instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.FileManagementService.BaseApis.Controllers;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.FileApis.Controllers
{
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/upload")]
    [Route("api/v{api-version:apiVersion}/upload")]
    [ApiController]
    public class UploadController : FileApiControllerBase
    {
        protected readonly IFileService _fileService;
        protected readonly IFileValidator _fileValidator;
        protected readonly StorageProviders.Business.IStorageProvider _storageProvider;
        public UploadController(IFileService fileService, IFileUrlGenerator fileUrlGenerator, IFileValidator fileValidator, IPermissionValidatorResolver permissionValidatorResolver, IHttpRequestHelper httpRequestHelper, ILogger<UploadController> logger, StorageProviders.Business.IStorageProvider storageProvider)
            : base(fileUrlGenerator, permissionValidatorResolver, httpRequestHelper, logger)
        {
            _fileService = fileService;
            _fileValidator = fileValidator;
            _storageProvider = storageProvider;
        }

        [HttpPost("image")]
        [ProducesResponseType(typeof(ResponseObject<FileResponseModel>), 200)]
        public virtual async Task<IActionResult> AddNewFileImage([FromForm] Apis.Models.UploadFileSimpleRequestModel model)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;

                var file = model.File;

                await _fileValidator.ValidFile(file);
                // The image check is based only on the file name, through GetFileType, and runs
                // after the general validation.
                if (file.FileName.GetFileType() != FileTypeEnum.Image) throw new ArgumentException("UploadFileMustBeImage");
                return await SaveFilesAsync(file, applicationId, user);
            });
        }

        [HttpPost]
        [ProducesResponseType(typeof(ResponseList<FileResponseModel>), 200)]
        public virtual async Task<IActionResult> AddNewFile([FromForm] Apis.Models.UploadFileSimpleRequestModel model)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;

                var file = model.File;

                await _fileValidator.ValidFile(file);
                // model.Id decides whether this call creates a new file or replaces the content of
                // an existing one; the two-argument overload below makes that choice.
                return await SaveFilesAsync(model.Id ,file, applicationId, user);
            });
        }

        [HttpPost("multiple")]
        [ProducesResponseType(typeof(ResponseList<FileResponseModel>), 200)]
        public virtual async Task<IActionResult> AddMultipleFile([FromForm] Apis.Models.UploadFilesSimpleRequestModel model)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;

                var results = new List<FileResponseModel>();

                var files = model.File;

                // Every file is validated before any is saved, so a validation exception on a
                // later file stops the request before storage is touched.
                foreach (var file in files)
                {
                    await _fileValidator.ValidFile(file);
                }

                // Files are saved one at a time in request order; an exception partway through
                // leaves the earlier files already stored.
                foreach (var file in files)
                {
                    results.Add(await SaveFilesAsync(file, applicationId, user));
                }

                return results;
            });
        }


        protected async Task<FileResponseModel> SaveFilesAsync(IFormFile file, Guid applicationId, RequestUser user)
        {
            var fileInfo = file.ConvertIFormFileToFileEntity(applicationId, user);
            
            // The entity returned by the service replaces the local one, so the response reflects
            // what the service stored rather than the pre-upload conversion.
            fileInfo = await _fileService.UploadAsync(applicationId, fileInfo, file, user);

            return await ConvertFileMetadataToResult(fileInfo, user, isAppendThumbnailUrlsToModel: true);
        }
        protected async Task<FileResponseModel> SaveFilesAsync(Guid? fileId, IFormFile file, Guid applicationId, RequestUser user)
        {
            // A null or Guid.Empty id falls back to a normal new upload instead of a lookup.
            if(fileId == null || fileId == Guid.Empty)
                return await SaveFilesAsync(file, applicationId, user);

            // The lookup is scoped to the application id, so an id that exists only under another
            // application is treated as not found and the request fails.
            var fileInfo = await _fileService.FindAsync(applicationId,fileId.Value);
            if(fileInfo == null)                
                throw new AggregateException("Không tìm thấy file hợp lệ");

            var fileConverted = file.ConvertIFormFileToFileEntity(applicationId, user);
            // Only FileUrl is refreshed from the storage provider; the existing record's other
            // metadata is kept and then persisted by the patch below.
            fileInfo.FileUrl = await _storageProvider.StoreContentAsync(fileInfo,file.OpenReadStream(),user);

            await _fileService.PatchUpdateAsync(applicationId,fileId.Value,fileInfo, user);

            return await ConvertFileMetadataToResult(fileInfo, user, isAppendThumbnailUrlsToModel: true);
        }


    }

}
