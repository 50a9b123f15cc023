// Stand-in for ABP's ASP.NET Core MVC integration (auto API controllers, exception handling, unit of work) and for the platform's sign-in server.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc
{
    public static class AbpAspNetCoreMvcExtensions
    {
        /// <summary>Serves the assembly's application services as controllers from DI, with permission policies and the sign-in stand-in.</summary>
        public static IMvcBuilder AddAbpAppServiceControllers(this IServiceCollection services, Assembly assembly)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
            services.AddScoped<IAuthorizationHandler, PermissionRequirementHandler>();
            services.AddAuthentication(BearerEmailHandler.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, BearerEmailHandler>(BearerEmailHandler.SchemeName, null);
            services.Replace(ServiceDescriptor.Transient<IControllerActivator, ServiceBasedControllerActivator>());
            return services.AddControllers(options =>
                {
                    options.Conventions.Add(new AppServiceConvention());
                    options.Filters.Add<AbpExceptionAndUnitOfWorkFilter>();
                    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                })
                .AddApplicationPart(assembly)
                .ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new AppServiceControllerFeatureProvider()));
        }

        /// <summary>Authentication, then a refusal of a bearer value that names no user, then authorization.</summary>
        public static IApplicationBuilder UseAbpSignIn(this IApplicationBuilder app)
        {
            app.UseAuthentication();
            app.Use(async (context, next) =>
            {
                // Any Authorization header that signs no one in ends the call with 401 here, even
                // for an endpoint that allows anonymous calls; ASP.NET Core's bearer handling
                // alone would let such a call through as anonymous.
                if (!string.IsNullOrEmpty(context.Request.Headers.Authorization) && context.User.Identity?.IsAuthenticated != true)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });
            return app.UseAuthorization();
        }
    }

    public class AppServiceControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo type)
            => type.IsClass && type.IsPublic && !type.IsAbstract && !type.IsGenericType && typeof(IApplicationService).IsAssignableFrom(type);
    }

    /// <summary>Routes api/app/{service}/{method} in kebab case, the verb from the method name's prefix, and binding sources.</summary>
    public class AppServiceConvention : IApplicationModelConvention
    {
        /// <summary>
        /// ABP also maps the prefix Patch to PATCH; here a method such as PatchAsync matches no
        /// prefix and falls to POST.
        /// </summary>
        private static readonly (string Verb, string[] Prefixes)[] Verbs =
        [
            ("GET", ["GetList", "GetAll", "Get"]),
            ("PUT", ["Put", "Update"]),
            ("DELETE", ["Delete", "Remove"]),
            ("POST", ["Create", "Add", "Insert", "Post"]),
        ];

        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
            {
                var serviceName = KebabCase(Regex.Replace(controller.ControllerType.Name, "AppService$", ""));
                foreach (var action in controller.Actions)
                {
                    var name = Regex.Replace(action.ActionMethod.Name, "Async$", "");
                    var (verb, prefix) = Verbs.SelectMany(v => v.Prefixes.Select(p => (v.Verb, p))).FirstOrDefault(v => name.StartsWith(v.p));
                    verb ??= "POST";
                    var rest = prefix == null ? name : name[prefix.Length..];
                    var template = "api/app/" + serviceName;
                    var idInRoute = rest.Length == 0 && verb != "POST" && action.Parameters.Any(p => p.Name == "id");
                    if (idInRoute) template += "/{id}";
                    if (rest.Length > 0) template += "/" + KebabCase(rest);
                    var selector = action.Selectors[0];
                    action.Selectors.Clear();
                    action.Selectors.Add(selector);
                    selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(template));
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint([verb]));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata([verb]));
                    foreach (var parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource == null))
                    {
                        var type = parameter.ParameterType;
                        parameter.BindingInfo ??= new BindingInfo();
                        parameter.BindingInfo.BindingSource =
                            typeof(IFormFile).IsAssignableFrom(type) || typeof(IEnumerable<IFormFile>).IsAssignableFrom(type) ? BindingSource.Form
                            : idInRoute && parameter.Name == "id" ? BindingSource.Path
                            : IsSimple(type) || verb == "GET" ? BindingSource.Query
                            : BindingSource.Body;
                    }
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
        }

        private static string KebabCase(string name) => Regex.Replace(name, "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
    }

    /// <summary>Refuses a value that does not bind with 400; saves what is still tracked at the end of a successful call; maps a missing entity to 404 and a refused permission to 401/403.</summary>
    public class AbpExceptionAndUnitOfWorkFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (!context.ModelState.IsValid)
            {
                context.Result = new BadRequestObjectResult(new { error = new { message = "Your request is not valid!", validationErrors = new SerializableError(context.ModelState) } });
                return;
            }
            var executed = await next();
            if (executed.Exception == null)
            {
                await context.HttpContext.RequestServices.GetRequiredService<UnitOfWork>().CompleteAsync();
                return;
            }
            // Any other exception is left unhandled and goes on to the host, while ABP's filter
            // writes a JSON error for every exception, with 500 for unknown ones. Writes done
            // before the throw were already saved by the repositories, so nothing is rolled back
            // as ABP's unit of work would.
            var status = executed.Exception switch
            {
                EntityNotFoundException => StatusCodes.Status404NotFound,
                AbpAuthorizationException => context.HttpContext.User.Identity?.IsAuthenticated == true ? StatusCodes.Status403Forbidden : StatusCodes.Status401Unauthorized,
                _ => 0
            };
            if (status == 0) return;
            executed.Result = new ObjectResult(new { error = new { message = executed.Exception.Message } }) { StatusCode = status };
            executed.ExceptionHandled = true;
        }
    }

    /// <summary>The sign-in stand-in: "Authorization: Bearer &lt;e-mail&gt;" of a user in the identity tables signs in as that user.</summary>
    public class BearerEmailHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IdentityUserManager userManager)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        public const string SchemeName = "Bearer";

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string header = Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header)) return AuthenticateResult.NoResult();
            if (!header.StartsWith("Bearer ")) return AuthenticateResult.Fail("Not a bearer value.");
            var principal = await userManager.CreatePrincipalAsync(header["Bearer ".Length..].Trim());
            return principal == null ? AuthenticateResult.Fail("Unknown user.") : AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName));
        }
    }
}
