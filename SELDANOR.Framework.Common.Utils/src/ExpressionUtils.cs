using FastDeepCloner;
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types;
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace SELDANOR.Framework.Common.Utils;


public static class ExpressionUtils
{
    // keyed by (input type + result type + expression text + variable names)
    private static readonly ConcurrentDictionary<string, object> _compiledExpressionCache = [];

    // keyed by (Type + Expression + Args)
    private static readonly ConcurrentDictionary<(Type Type, string Expression, string Args), Delegate> _objectExpressionCache = [];

    public static CompiledExpression<bool, bool> CompileBoolean(
        (string Expression, object[] Args) normalizedExpression,
        HashSet<string> variables)
    {
        var cacheKey = BuildCacheKey<bool, bool>(normalizedExpression.Expression, variables);

        return (CompiledExpression<bool, bool>)_compiledExpressionCache.GetOrAdd(
            cacheKey,
            (_) =>
            {
                return Compile<bool, bool>(normalizedExpression, variables);
            });
    }

    public static CompiledExpression<double, double> CompileNumeric(
        (string Expression, object[] Args) normalizedExpression,
        HashSet<string> variables)
    {
        var cacheKey = BuildCacheKey<double, double>(normalizedExpression.Expression, variables);

        return (CompiledExpression<double, double>)_compiledExpressionCache.GetOrAdd(
            cacheKey,
            (_) =>
            {
                return Compile<double, double>(normalizedExpression, variables);
            });
    }

    public static CompiledExpression<double, bool> CompileNumericBoolean(
        (string Expression, object[] Args) normalizedExpression,
        HashSet<string> variables)
    {
        var cacheKey = BuildCacheKey<double, bool>(normalizedExpression.Expression, variables);

        return (CompiledExpression<double, bool>)_compiledExpressionCache.GetOrAdd(
            cacheKey,
            (_) =>
            {
                return Compile<double, bool>(normalizedExpression, variables);
            });
    }

    /// <summary>
    /// Rewrites every variable name to an array slot and compiles the result, so callers pass
    /// values in IndexMap order.
    /// </summary>
    private static CompiledExpression<TInput, TResult> Compile<TInput, TResult>(
        (string Expression, object[] Args) normalizedExpression,
        HashSet<string> variables)
    {
        if (string.IsNullOrWhiteSpace(normalizedExpression.Expression)) throw new ArgumentNullException("Expression");

        // Sorted so the indexes do not depend on the set's order; for {"b","a"}, a gets slot 0 and
        // b gets slot 1.
        var variableNames = variables
            .OrderBy(x => x)
            .ToList();

        var indexMap = new Dictionary<string, int>();
        for (var i = 0; i < variableNames.Count; i++)
        {
            indexMap[variableNames[i]] = i;
        }

        var expressionToCompile = normalizedExpression.Expression;

        // Longest names go first so that a short name cannot replace part of a longer one, e.g.
        // "ab" is rewritten before "a".
        foreach (var variable in variableNames.OrderByDescending(x => x.Length))
        {
            // The lookbehind skips matches preceded by a word character or a dot, so member access
            // like "x.a" and longer identifiers stay intact.
            var pattern = $@"(?<![\w.])" + Regex.Escape(variable) + @"\b";
            expressionToCompile = Regex.Replace(
                expressionToCompile,
                pattern,
                $"vals[{indexMap[variable]}]");
        }

        // Only "vals" is visible to the interpreter, so any variable left unrewritten in the text
        // fails to compile.
        var delegateFunc = new DynamicExpresso.Interpreter().ParseAsDelegate<Func<TInput[], TResult>>(expressionToCompile, new[] { "vals" });


        return new CompiledExpression<TInput, TResult>
        {
            Func = delegateFunc,
            IndexMap = indexMap,
            RewrittenExpression = expressionToCompile
        };
    }

    /// <summary>
    /// Calculates a numeric or string based result from an expression passed in.
    /// Uses an internal cache to improve performance when passing the same expression multiple times.
    /// </summary>
    /// <typeparam name="T">The object type to evaluate.</typeparam>
    /// <param name="obj">The object to evaluate the expression against.</param>
    /// <param name="normalizedExpression">The expression of properties to evaluate against the supplied object, with its arguments.</param>
    /// <returns>The computed result from the expression. Can be numeric or string based depending on the expression.</returns>
    public static object Calculate<T>(this T obj, (string Expression, object[] Args) normalizedExpression)
    {
        // An empty expression counts as no condition and returns true without looking at obj, even
        // when obj is null.
        if (string.IsNullOrWhiteSpace(normalizedExpression.Expression)) return true;

        if (obj == null) throw new ArgumentNullException(nameof(obj)
, "Must supply an object to evaluate.");

        try
        {
            var type = obj.GetType();

            // The key is the runtime type, not T, so one cached delegate serves every object of
            // the same concrete type. The Args, with their types, are compiled into the delegate,
            // so they are part of the key.
            var args = JsonConvert.SerializeObject(normalizedExpression.Args?.Select(arg => new[] { arg?.GetType().FullName, arg }));
            var compiled = (Func<object, object>)_objectExpressionCache.GetOrAdd((type, normalizedExpression.Expression, args), key =>
            {
                var param = Expression.Parameter(type, "x");
                var lambda = DynamicExpressionParser.ParseLambda(ExpressionConfig.GetConfig(), new[] { param }, typeof(object), key.Expression, normalizedExpression.Args);
                var compiled = lambda.Compile();
                return (Func<object, object>)(input => compiled.DynamicInvoke(input)!);
            });

            return compiled(obj);
        }
        catch (Exception ex)
        {
            // Parse and invoke errors are wrapped with the expression text and the object
            // serialized to JSON, so the object's contents show up in the message.
            throw new Exception($"Failed to invoke expression." +
                $" Expression={normalizedExpression.Expression}," +
                $" Object={JsonConvert.SerializeObject(obj)}," +
                $" Message={ex.Message}", ex);
        }
    }

    private static string BuildCacheKey<TInput, TResult>(string expression, HashSet<string> variables)
    {
        // Example: "Double:Boolean:a > b:a,b".
        return typeof(TInput).Name + ":" +
               typeof(TResult).Name + ":" +
               expression + ":" +
               string.Join(",", variables.OrderBy(x => x));
    }

    
}

public class CompiledExpression<TInput, TResult>
{
    /// <summary>
    /// Takes its arguments in IndexMap order, which is the alphabetical order of the variable
    /// names.
    /// </summary>
    public required Func<TInput[], TResult> Func { get; init; }
    public required Dictionary<string, int> IndexMap { get; init; }
    public required string RewrittenExpression { get; init; }
}
