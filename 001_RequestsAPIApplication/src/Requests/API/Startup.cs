/*
 * Registers and configures every part of the service. It binds configuration, builds a singleton
 * AES encryptor, and sets up the PostgreSQL context, scoped repositories and services, and a
 * background message loop. Typed HTTP clients to other services each pass through
 * HttpClientAuthorizationDelegatingHandler. JWT bearer authentication, controllers with Newtonsoft
 * JSON and FluentValidation, and Swagger are added too. Configure then fixes the middleware order:
 * routing, authentication, authorization, endpoints.
 */
using System.Text;
using FluentValidation;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Authorization;
using Requests.API.Application.Services;
using Requests.API.Application.Validations;
using Requests.API.Setup;
using Requests.Infrastructure;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Queries;
using Requests.Infrastructure.Repository;

namespace Requests.API
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // The code stores DateTime.Now in timestamp columns.
            System.AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // Binds the AppSettings configuration section for consumers of IOptions<AppSettings>.
            services.Configure<AppSettings>(Configuration.GetSection("AppSettings"));
            // Registers IHttpContextAccessor so code outside controllers can reach the current
            // request.
            services.AddHttpContextAccessor();

            // Built once, eagerly, while services are registered, so the EncryptionKey:Data value
            // is read before the host is built and the instance is shared by every request.
            services.AddSingleton<IEncryptor>(new AesEncryptor(Configuration["EncryptionKey:Data"]));
            // AddDbContext makes the context scoped, one per request. Code running outside a
            // request must create its own scope, as Program and SystemMessagesHostedService do.
            services.AddDbContext<RequestsContext>(options => options.UseNpgsql(Configuration.GetConnectionString("DefaultConnection")));

            // Repositories are scoped like the context, so within one request they share a
            // RequestsContext. The services commit their queued changes through the repository's
            // UnitOfWork.SaveEntitiesAsync.
            services.AddScoped<IRequestQueries, RequestQueries>();
            services.AddScoped<IRequestsRepository, RequestsRepository>();
            services.AddScoped<ICategoryRepository, CategoryRepository>();
            services.AddScoped<IResponseRepository, ResponseRepository>();
            services.AddScoped<IStatusRepository, StatusRepository>();
            services.AddScoped<IStatusChangeRepository, StatusChangeRepository>();
            services.AddScoped<ISystemMessageRepository, SystemMessageRepository>();
            services.AddScoped<IUserDefaultLocationRepository, UserDefaultLocationRepository>();
            services.AddScoped<IAccessTimeRepository, AccessTimeRepository>();
            services.AddScoped<IActivityLogRepository, ActivityLogRepository>();
            services.AddScoped<IFileRepository, FileRepository>();
            services.AddScoped<IQuotaRepository, QuotaRepository>();

            // A singleton lives for the whole app, so StringResourceService must not take scoped
            // dependencies such as the repositories or the context.
            services.AddSingleton<IStringResourceService, StringResourceService>();
            services.AddScoped<IFileService, FileService>();
            services.AddScoped<IAccessTimeService, AccessTimeService>();
            services.AddScoped<IQuotaService, QuotaService>();
            services.AddScoped<IReportingService, ReportingService>();
            services.AddScoped<IRequestService, RequestService>();
            services.AddScoped<ISystemMessageNotificationService, SystemMessageNotificationService>();
            // Runs the periodic system-message dequeue loop for the lifetime of the host.
            services.AddHostedService<SystemMessagesHostedService>();

            // Transient because IHttpClientFactory builds a fresh handler instance for each client
            // handler pipeline it creates.
            services.AddTransient<HttpClientAuthorizationDelegatingHandler>();
            // Each typed client receives a factory-managed HttpClient whose pipeline includes the
            // delegating handler.
            services.AddHttpClient<ILocationsService, LocationsService>().AddHttpMessageHandler<HttpClientAuthorizationDelegatingHandler>();
            services.AddHttpClient<IUsersService, UsersService>().AddHttpMessageHandler<HttpClientAuthorizationDelegatingHandler>();
            services.AddHttpClient<IMessageService, MessageService>().AddHttpMessageHandler<HttpClientAuthorizationDelegatingHandler>();
            services.AddHttpClient<INotificationService, NotificationService>().AddHttpMessageHandler<HttpClientAuthorizationDelegatingHandler>();
            services.AddHttpClient<IFileStorageService, FileStorageService>().AddHttpMessageHandler<HttpClientAuthorizationDelegatingHandler>();

            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options =>
                {
                    // Stores the raw bearer token in the authentication properties so it can be
                    // read back later in the request.
                    options.SaveToken = true;
                    // With mapping off, claims keep their JWT names such as sub, role and
                    // location_id. The NameClaimType and RoleClaimType below and
                    // ClaimsPrincipalExtensions rely on those names; turning mapping on would
                    // rename sub and role to long claim URIs.
                    options.MapInboundClaims = false;
                    // Tokens are checked for signature and, by the library default, lifetime;
                    // issuer and audience are not checked. The signing key is the UTF-8 bytes of
                    // Jwt:Key, read when the bearer options are first built.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = false,
                        ValidateAudience = false,
                        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration["Jwt:Key"])),
                        NameClaimType = "sub",
                        RoleClaimType = "role"
                    };
                });

            // Controllers return entities, whose navigations point back at each other.
            services.AddControllers().AddNewtonsoftJson(options => options.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore);
            // Runs the registered validators on bound action arguments before the action executes
            // and puts any failures into ModelState.
            services.AddFluentValidationAutoValidation();
            // Registers every validator found in the assembly that contains
            // CreateCategoryValidator.
            services.AddValidatorsFromAssemblyContaining<CreateCategoryValidator>();
            services.AddSwaggerGen();
        }

        public void Configure(IApplicationBuilder app)
        {
            // The Swagger JSON and UI are mapped with no environment check.
            app.UseSwagger();
            app.UseSwaggerUI();
            // UseRouting must come before UseAuthentication and UseAuthorization so the selected
            // endpoint's metadata, such as [Authorize], is known when they run. Both must also
            // come before UseEndpoints.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                // A conventional route added alongside the attribute-routed controllers mapped
                // above.
                endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}");
            });
        }
    }
}
