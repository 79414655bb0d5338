/*
 * Builds the web host with controllers, API versioning and singleton services, then maps
 * controller routes and runs.
 */
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.StorageProviders.Business;
using GALREVAN.Framework.ApiUtils.Utils;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddApiVersioning().AddMvc();
builder.Services
    .AddSingleton<IFileService, FileService>()
    .AddSingleton<IFileValidator, FileValidator>()
    .AddSingleton<IFileUrlGenerator, LocalStorageProvider>()
    .AddSingleton<IStorageProvider, LocalStorageProvider>()
    .AddSingleton<IPermissionValidatorResolver, PermissionValidatorResolver>()
    .AddSingleton<IHttpRequestHelper, HttpRequestHelper>();
var app = builder.Build();
app.MapControllers();
app.Run();
