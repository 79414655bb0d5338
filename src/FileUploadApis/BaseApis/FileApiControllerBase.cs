/*
 * Base class for the file API controllers. ExecuteFunction reads the caller and an optional
 * application id from the request and returns 401 unless the permission check passes. Otherwise it
 * runs the delegate and wraps its result in a ResponseObject for a 200 reply, or logs any
 * exception and returns 400 with the exception message. ConvertFileMetadataToResult maps a stored
 * entity to the response model, taking its URL from the URL generator.
 */
using Microsoft.AspNetCore.Mvc;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.BaseApis.Controllers
{
    public abstract class FileApiControllerBase(IFileUrlGenerator fileUrlGenerator, IPermissionValidatorResolver permissionValidatorResolver, IHttpRequestHelper httpRequestHelper, ILogger logger) : ControllerBase
    {
        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            var user = httpRequestHelper.GetRequestUser(Request);
            var appId = httpRequestHelper.GetApplicationId(Request);
            // With no appId in the query, the user's own ApplicationId is checked, which the shown
            // resolver always accepts. The delegate still receives the null appId.
            if (user == null || !permissionValidatorResolver.IsValid(user, appId ?? user.ApplicationId))
                return Unauthorized();
            try
            {
                return Ok(new ResponseObject<T> { Data = await function(user, appId) });
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                return BadRequest(new ResponseObject<T> { Message = ex.Message });
            }
        }

        /// <summary>
        /// The user and isAppendThumbnailUrlsToModel are not used, and the task is already complete
        /// when returned.
        /// </summary>
        protected Task<FileResponseModel> ConvertFileMetadataToResult(FileEntity file, RequestUser user, bool isAppendThumbnailUrlsToModel) =>
            Task.FromResult(new FileResponseModel { Id = file.Id, FileName = file.FileName, Url = fileUrlGenerator.GenerateUrl(file) });
    }
}
