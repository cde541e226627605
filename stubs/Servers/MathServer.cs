// Stand-in for the outside Math (formula) server, which cannot be had here. Under /math/ it answers
// Api/External/Math/RunCodeAjax (evaluates the formula in `code` with NCalc, keeping each parsed
// formula in a cache) and Api/External/Math/ClearCache (drops the cached formulas whose codes are
// posted, or all of them for an empty list), each with an ajax result {Type, Content, Data}.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using NCalc;

public static class MathServer
{
    private static readonly ConcurrentDictionary<string, Expression> Formulas = new();

    private static IResult Answer(int type, string content, object data = null)
        => Results.Json(new { Type = type, Content = content, Data = data }, new JsonSerializerOptions());

    public static void Map(WebApplication app)
    {
        app.MapPost("/math/Api/External/Math/RunCodeAjax", (string code) =>
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return Answer(500, "公式不能为空");
            }
            try
            {
                object value = Formulas.GetOrAdd(code, c => new Expression(c)).Evaluate();
                return Answer(200, "公式运行成功", value);
            }
            catch (Exception ex)
            {
                Formulas.TryRemove(code, out _);
                return Answer(500, "公式运行失败:" + ex.Message);
            }
        });

        app.MapPost("/math/Api/External/Math/ClearCache", ([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] string[] keys) =>
        {
            int count = Formulas.Count;
            if (keys == null || keys.Length == 0)
            {
                Formulas.Clear();
            }
            else
            {
                count = keys.Count(k => k != null && Formulas.TryRemove(k, out _));
            }
            return Answer(200, $"清除缓存{count}项", count);
        });
    }
}
