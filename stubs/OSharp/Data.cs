// Stand-in for the OSharp library (not served here): results of operations and ajax calls,
// argument checks and the singleton holder.
using Newtonsoft.Json;
using OSharp.Data;

namespace OSharp.Data
{
    public enum OperationResultType
    {
        ValidError,
        QueryNull,
        NoChanged,
        Success,
        Error,
        QuerySuccess
    }

    /// <summary>
    /// This stub has only these three result types, unlike OSharp, whose AjaxResultType also has
    /// members for unauthorised, forbidden, not found and locked requests.
    /// </summary>
    public enum AjaxResultType
    {
        Success = 200,
        Info = 203,
        Error = 500
    }

    /// <summary>The result of a business operation.</summary>
    public class OperationResult
    {
        public OperationResult() : this(OperationResultType.NoChanged) { }

        public OperationResult(OperationResultType type, string message = null, object data = null)
        {
            ResultType = type;
            Message = message;
            Data = data;
        }

        public OperationResultType ResultType { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }

        public bool Succeeded => ResultType == OperationResultType.Success || ResultType == OperationResultType.QuerySuccess;

        public bool Error => ResultType == OperationResultType.Error || ResultType == OperationResultType.ValidError;
    }

    /// <summary>Argument checks that throw on a bad value.</summary>
    public static class Check
    {
        public static void NotNull<T>(T value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void NotNullOrEmpty(string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException($"参数“{paramName}”不能为空", paramName);
            }
        }

        public static void NotNullOrEmpty<T>(IEnumerable<T> collection, string paramName)
        {
            NotNull(collection, paramName);
            if (!collection.Any())
            {
                throw new ArgumentException($"参数“{paramName}”不能为空", paramName);
            }
        }

        public static void GreaterThan<T>(T value, string paramName, T target) where T : IComparable<T>
        {
            if (value.CompareTo(target) <= 0)
            {
                throw new ArgumentOutOfRangeException(paramName, $"参数“{paramName}”的值必须大于“{target}”");
            }
        }

        public static void LessThan<T>(T value, string paramName, T target, bool canEqual = false) where T : IComparable<T>
        {
            int compare = value.CompareTo(target);
            if (compare > 0 || compare == 0 && !canEqual)
            {
                throw new ArgumentOutOfRangeException(paramName, $"参数“{paramName}”的值必须小于{(canEqual ? "或等于" : "")}“{target}”");
            }
        }
    }

    /// <summary>Holds one instance of a type, set once at start.</summary>
    public static class Singleton<T>
    {
        public static T Instance { get; set; }
    }
}

namespace OSharp.AspNetCore.UI
{
    /// <summary>The answer of an ajax call.</summary>
    public class AjaxResult
    {
        public AjaxResult() : this(null) { }

        public AjaxResult(string content, AjaxResultType type = AjaxResultType.Success, object data = null)
        {
            Content = content;
            Type = type;
            Data = data;
        }

        public AjaxResult(string content, object data, AjaxResultType type = AjaxResultType.Success)
            : this(content, type, data) { }

        public AjaxResultType Type { get; set; }

        public string Content { get; set; }

        public object Data { get; set; }

        [JsonIgnore]
        public string Message { get => Content; set => Content = value; }

        public bool Succeeded() => Type == AjaxResultType.Success;

        public bool Errored() => Type == AjaxResultType.Error;
    }

    /// <summary>The answer of an ajax call with typed data.</summary>
    public class AjaxResult<T> : AjaxResult
    {
        public AjaxResult() { }

        public AjaxResult(string content, AjaxResultType type = AjaxResultType.Success)
            : base(content, type) { }

        public AjaxResult(string content, T data, AjaxResultType type = AjaxResultType.Success)
            : base(content, type, data) { }

        public new T Data { get => base.Data is T data ? data : default; set => base.Data = value; }

        public static AjaxResult<T> Success(T data) => new AjaxResult<T>("操作成功", data);

        public static AjaxResult<T> Error(string content) => new AjaxResult<T>(content, AjaxResultType.Error);
    }

    public static class AjaxResultExtensions
    {
        /// <summary>Turns an operation result into an ajax result, with its data or without.</summary>
        public static AjaxResult ToAjaxResult(this OperationResult result, bool containsData)
        {
            return result.ToAjaxResult(containsData ? data => data : null);
        }

        /// <summary>Turns an operation result into an ajax result, its data passed through <paramref name="dataFunc"/>.</summary>
        public static AjaxResult ToAjaxResult(this OperationResult result, Func<object, object> dataFunc = null, bool includeStackTrace = false)
        {
            AjaxResultType type = result.Succeeded ? AjaxResultType.Success
                : result.Error ? AjaxResultType.Error
                : AjaxResultType.Info;
            // With no message, this stub falls back to the enum member's name, unlike OSharp,
            // which uses the description text of the result type.
            return new AjaxResult(result.Message ?? result.ResultType.ToString(), type, dataFunc?.Invoke(result.Data));
        }
    }
}
