/*
 * Builds the web API: binds DBSettings from configuration, registers the mapper and services, puts
 * JwtMiddleware in the pipeline ahead of the mapped controllers, and runs.
 */
using ObsaVex.DBModels;
using ObsaVex.IService;
using ObsaVex.Mapper;
using ObsaVex.Services;
using ObsaVex.Utilities;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<DBSettingsModel>(builder.Configuration.GetSection("DBSettings"));
builder.Services.AddAutoMapper(config => config.AddProfile<MappingProfile>());
// Config and JWT services are singletons shared by all requests, while AuthService and the
// services after it are scoped, so one request's CurrentUser is never seen by another.
builder.Services.AddSingleton<IConfigManager, ConfigManager>();
builder.Services.AddSingleton<IJwtService, JwtService>();
builder.Services.AddScoped<IAuthService, AuthService>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IRefreshTokenService, RefreshTokenService>();
builder.Services.AddScoped<IMessageBroadcastService, MessageBroadcastService>();
builder.Services.AddScoped<JwtMiddleware>();
builder.Services.AddControllers();

var app = builder.Build();
app.UseMiddleware<JwtMiddleware>();
app.MapControllers();
app.Run();
