/*
 * A single test, IsApiService, decides in three places which types become API services: DI
 * registration, controller discovery and routing. Because all three use it, they always agree. A
 * type must also derive from ControllerBase. AddApiServices stands in for AddControllers and
 * returns the MVC builder for further setup.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace JalleLor.Core
{
    /// <summary>
    /// Makes every public class named *ApiService a web API controller: named after the class less
    /// "ApiService", routed as api/{area}/{controller}/{action}, complex parameters read from the
    /// JSON body, and each service also in DI, since some services are injected into others.
    /// </summary>
    public static class ApiServiceConventions
    {
        /// <summary>
        /// Its length is what is cut from the class name, e.g. "UserApiService" becomes "User".
        /// </summary>
        private const string Suffix = "ApiService";

        public static IMvcBuilder AddApiServices(this IServiceCollection services)
        {
            // Only this assembly is scanned.
            IEnumerable<Type> apiServices = typeof(ApiServiceConventions).Assembly.GetTypes().Where(IsApiService);
            foreach (Type type in apiServices)
            {
                // Each service is registered as scoped before AddControllersAsServices runs. That
                // call only tries to add each controller as transient, so these scoped entries
                // stay.
                services.AddScoped(type);
            }
            return services.AddControllers(options =>
                {
                    options.Conventions.Add(new RouteConvention());
                    // Action names keep an "Async" ending, so a method GetAsync is routed as
                    // .../GetAsync and not .../Get.
                    options.SuppressAsyncSuffixInActionNames = false;
                })
                .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new ApiServiceFeatureProvider()))
                .AddControllersAsServices();
        }

        private static bool IsApiService(Type type) => type.IsClass && type.IsPublic && !type.IsAbstract && !type.ContainsGenericParameters
            && type.Name.EndsWith(Suffix) && typeof(ControllerBase).IsAssignableFrom(type);

        /// <summary>
        /// This provider is added next to the default one, so ordinary controllers are still found.
        /// It also accepts *ApiService types, which lack the Controller ending.
        /// </summary>
        private class ApiServiceFeatureProvider : ControllerFeatureProvider
        {
            protected override bool IsController(TypeInfo typeInfo) => IsApiService(typeInfo);
        }

        private class RouteConvention : IApplicationModelConvention
        {
            public void Apply(ApplicationModel application)
            {
                // Other controllers keep their own names and routes.
                foreach (ControllerModel controller in application.Controllers.Where(c => IsApiService(c.ControllerType)))
                {
                    controller.ControllerName = controller.ControllerType.Name[..^Suffix.Length];
                    // The area is taken from the controller's route values. Without one, area is
                    // null and the template becomes api//User/Get.
                    controller.RouteValues.TryGetValue("area", out string area);
                    foreach (ActionModel action in controller.Actions)
                    {
                        foreach (SelectorModel selector in action.Selectors)
                        {
                            // Every selector gets this template, so any route template set by
                            // attributes on the action is replaced.
                            selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute($"api/{area}/{controller.ControllerName}/{action.ActionName}"));
                        }
                        // A delegate parameter is never bound: the action gets its default value.
                        foreach (ParameterModel parameter in action.Parameters.Where(p => typeof(Delegate).IsAssignableFrom(p.ParameterType)).ToList())
                        {
                            // Removing works because ToList first took a copy of the matches, so
                            // action.Parameters is not changed while it is being enumerated.
                            action.Parameters.Remove(parameter);
                        }
                        // Only parameters with no explicit binding source are changed; one marked
                        // FromQuery, for example, stays as it is.
                        foreach (ParameterModel parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource == null))
                        {
                            // Examples: an IFormFile is read from the form, an int or Guid? keeps
                            // MVC's default binding, and a DTO class is read from the JSON body.
                            BindingSource source = typeof(IFormFile).IsAssignableFrom(parameter.ParameterType) ? BindingSource.FormFile
                                : IsSimple(parameter.ParameterType) ? null
                                : BindingSource.Body;
                            if (source != null)
                            {
                                // BindingInfo may be null here, so one is created before its
                                // source is set.
                                parameter.BindingInfo ??= new BindingInfo();
                                parameter.BindingInfo.BindingSource = source;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A type counts as simple when its TypeConverter converts from string. A nullable type
            /// is first unwrapped, so int? is judged as int.
            /// </summary>
            private static bool IsSimple(Type type) => global::System.ComponentModel.TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(type) ?? type).CanConvertFrom(typeof(string));
        }
    }
}
