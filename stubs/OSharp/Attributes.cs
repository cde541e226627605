// Stand-in for the OSharp library (not served here): the attributes that the services carry.
// Areas give the route's area, [LoggedIn] asks for a signed-in user, [UnitOfWork] commits the
// request's unit of work when the action succeeds and rolls it back when it fails. The module and
// function attributes are metadata only.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Entity;

namespace OSharp.AspNetCore.Mvc
{
    /// <summary>The area of a service; it becomes the {area} part of its routes.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class AreaInfoAttribute : AreaAttribute
    {
        public AreaInfoAttribute(string area) : base(area) { }

        public string Display { get; set; }

        public double Order { get; set; }
    }
}

namespace OSharp.Authorization
{
    /// <summary>The action needs a signed-in user.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class LoggedInAttribute : AuthorizeAttribute
    {
    }
}

namespace OSharp.Authorization.Modules
{
    /// <summary>Module metadata of a service or function.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class ModuleInfoAttribute : Attribute
    {
        public string Position { get; set; }

        public string PositionName { get; set; }

        public double Order { get; set; }

        public bool IgnoreSysModule { get; set; }
    }

    /// <summary>A function that this function depends on.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class DependOnFunctionAttribute : Attribute
    {
        public DependOnFunctionAttribute(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public string Controller { get; set; }

        public string Area { get; set; }
    }
}

namespace OSharp.AspNetCore.Mvc.Filters
{
    /// <summary>
    /// Commits the request's unit of work after the action, unless the action threw or answered an
    /// error; then the unit of work is rolled back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class UnitOfWorkAttribute : ActionFilterAttribute
    {
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            ActionExecutedContext executed = await next();
            IUnitOfWork unitOfWork = context.HttpContext.RequestServices.GetRequiredService<IUnitOfWork>();
            object value = (executed.Result as ObjectResult)?.Value;
            bool failed = executed.Exception != null && !executed.ExceptionHandled
                || value is AjaxResult { Type: AjaxResultType.Error }
                || value is OperationResult { Error: true };
            if (failed)
            {
                unitOfWork.Rollback();
            }
            else
            {
                unitOfWork.Commit();
            }
        }
    }
}
