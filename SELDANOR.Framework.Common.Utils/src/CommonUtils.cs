/*
 * Extension helpers for filters, sorting, paging, enums, configuration, dates, cloning, exceptions
 * and async sequences. Filters are combined with Join and compared with Contains, which works on
 * the truth maps that TruthConditionUtils builds. The same Filter and Sort objects are either
 * applied in memory (Sort, Paginate) or rendered as SQL text: GenerateSqlFilter recurses over
 * compound filters and formats each leaf value through FormatSqlValue. The only shared state is a
 * thread-safe cache of TypeAccessor per entity type, used when formatting SQL values.
 * ReduceByTimeResolution relies on FirstDayOfDateWeek for weekly buckets.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using FastDeepCloner;
using FastMember;
using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Utils;

public static class CommonUtils
{
    /// <summary>
    /// A null side yields the other side unchanged, so joining two nulls yields null. Otherwise
    /// both filters become children of a new compound filter, And by default. Nested joins are not
    /// flattened, so joining three filters one by one gives two levels.
    /// </summary>
    public static Filter Join(this Filter filter, Filter filterToJoin, BooleanOperator @operator = BooleanOperator.And) => (filter, filterToJoin) switch
    {
        (null, _) => filterToJoin,
        (_, null) => filter,
        _ => new Filter(@operator, [filter, filterToJoin])
    };

    /// <summary>
    /// The result is false as soon as a row where the filter is false and a row where the compared
    /// filter is true give every shared key the same value, and true only if at least one key was
    /// shared and no such pair of rows was found.
    /// </summary>
    public static bool Contains(this Filter filter, Filter comparedFilter)
    {
        var filterFalseRows = TruthConditionUtils.ToRowAndTruthMap(filter).Where(x => !x.Value).Select(x => x.Key);
        // Only the source map is built once here; the Where and Select are lazy and run again for
        // every row of the outer loop.
        var comparedTrueRows = TruthConditionUtils.ToRowAndTruthMap(comparedFilter).Where(x => x.Value).Select(x => x.Key);
        var contains = false;

        foreach (var filterRow in filterFalseRows)
        {
            foreach (var comparedRow in comparedTrueRows)
            {
                var sharedKeys = filterRow.Keys.Where(comparedRow.ContainsKey).ToList();
                if (sharedKeys.Count > 0)
                {
                    // The flag is set for any pair that shares a key, even one whose values
                    // differ. Example: a false row {a:true} and a true row {a:false} share a but
                    // disagree, so the method returns true; with a true row {a:true} it returns
                    // false at once.
                    contains = true;
                    if (sharedKeys.All(item => filterRow[item] == comparedRow[item]))
                    {
                        return false;
                    }
                }
            }
        }
        return contains;
    }

    /// <summary>
    /// A null or empty sort returns the input unchanged and unordered.
    /// </summary>
    public static IEnumerable<T> Sort<T>(this IEnumerable<T> entities, Sort sort) where T : IDto
    {
        if (sort?.PropertiesSort == null || sort.PropertiesSort.Length == 0)
        {
            return entities;
        }

        // The accessor is built for the static type T, and properties are read by name only when
        // the result is enumerated.
        var accessor = TypeAccessor.Create(typeof(T));
        // This seed only gives resultQuery its ordered type. PropertiesSort is known to be
        // non-empty here, so the first loop pass always replaces it.
        var resultQuery = Enumerable.Empty<T>().OrderBy(x => 1);
        var isFirst = true;

        foreach (var propertySort in sort.PropertiesSort)
        {
            if (isFirst)
            {
                // The first property uses OrderBy and later ones use ThenBy, so earlier entries
                // take precedence. Example: [Name Asc, Age Desc] sorts by Name and breaks ties by
                // Age descending. Each lambda captures its own loop variable, so each keeps its
                // own Name.
                resultQuery =
                    propertySort.SortDirection == SortDirectionEnum.Asc ?
                    entities.OrderBy(x => accessor[x!, propertySort.Name]) :
                    entities.OrderByDescending(x => accessor[x!, propertySort.Name]);
                isFirst = false;
            }
            else
            {
                resultQuery =
                    propertySort.SortDirection == SortDirectionEnum.Asc ?
                    resultQuery.ThenBy(x => accessor[x!, propertySort.Name]) :
                    resultQuery.ThenByDescending(x => accessor[x!, propertySort.Name]);
            }
        }

        return resultQuery;
    }

    /// <summary>
    /// A null paginate returns the input unchanged.
    /// </summary>
    public static IEnumerable<T> Paginate<T>(this IEnumerable<T> entities, Paginate paginate)
    {
        if (paginate == null)
        {
            return entities;
        }

        using var enumerator = entities.GetEnumerator();
        // An empty source gives an empty array instead of a deferred query.
        if (!enumerator.MoveNext())
        {
            return [];
        }

        // Deferred: Skip 20 with Limit 10 yields the 21st through 30th items.
        return entities.Skip(paginate.Skip).Take(paginate.Limit);
    }

    /// <summary>
    /// All declared values of T are returned in Enum.GetValues order, which is sorted by underlying
    /// value. With removeFirstAndLast the enum needs at least two values, because First and Last
    /// throw on an empty list.
    /// </summary>
    public static IEnumerable<T> GetFlags<T>(bool removeFirstAndLast) where T : Enum
    {
        var flags = Enum.GetValues(typeof(T)).Cast<Enum>().ToList();
        if (removeFirstAndLast)
        {
            flags.Remove(flags.First());
            flags.Remove(flags.Last());
        }

        var list = new List<T>();
        foreach (var value in flags)
        {
            list.Add((T)value);
        }

        return list;
    }

    public static IEnumerable<T> GetFlags<T>(this T input, bool removeFirstAndLast) where T : Enum
    {
        // The values come from the runtime type of input.
        var flags = Enum.GetValues(input.GetType()).OfType<Enum>().ToList();
        if (removeFirstAndLast)
        {
            flags.Remove(flags.First());
            flags.Remove(flags.Last());
        }

        var list = new List<T>();
        foreach (var value in flags)
        {
            // HasFlag is true when every bit of value is set in input. Example: with Read=1,
            // Write=2, ReadWrite=3 and input 3, all three are kept. A member equal to zero always
            // passes.
            if (input.HasFlag(value))
            {
                list.Add((T)value);
            }
        }

        return list;
    }

    public static byte[] GetUTF8Bytes(this string str) => new UTF8Encoding().GetBytes(str);

    /// <summary>
    /// Checks run in this order: a null request for a non-nullable struct throws, then the
    /// configured value is used, then the converted default, then default(T) if nulls are allowed,
    /// and otherwise the call throws.
    /// </summary>
    public static T GetValueEx<T>(this IConfiguration configuration, string variable, object? defaultValue = null, bool isAllowNull = false)
    {
        var type = typeof(T);

        if (isAllowNull)
        {
            var isNonNullableStruct = type.IsValueType && Nullable.GetUnderlyingType(type) == null; // non nullable like int, DateTime, bool and not like int? or Nullable<DateTime>
            if (isNonNullableStruct)
            {
                throw new Exception($"Invalid arguments. Can't allow nulls for non nullable type. Type={typeof(T).Name}, Variable={variable}");
            }
        }

        // The binder's GetValue returns null when the key is absent. Example:
        // GetValueEx<int>("Port", "8080") with no Port key returns 8080 after TypeUtils.To
        // converts it.
        var value = configuration.GetValue(type, variable);
        if (value != null)
        {
            return (T)value;
        }

        if (defaultValue != null)
        {
            value = TypeUtils.To(defaultValue, type);
            return (T)value;
        }

        if (isAllowNull)
        {
            return default;
        }

        throw new Exception($"Environment variable {variable} is missing");
    }

    /// <summary>
    /// The culture's own calendar, week rule and first weekday decide the number. For en-US the
    /// week starts on Sunday and week 1 is the week containing January 1. An unknown culture name
    /// makes the CultureInfo constructor throw.
    /// </summary>
    public static int GetWeekOfYear(this DateTime now, string cultureInfoName = "en-US")
    {
        var cultureInfo = new CultureInfo(cultureInfoName);
        var calendar = cultureInfo.Calendar;
        var calendarWeekRule = cultureInfo.DateTimeFormat.CalendarWeekRule;
        var dayOfWeek = cultureInfo.DateTimeFormat.FirstDayOfWeek;
        return calendar.GetWeekOfYear(now, calendarWeekRule, dayOfWeek);
    }

    public static DateTime FirstDayOfDateWeek(this DateTime now)
    {
        // The first-Thursday arithmetic below needs the ISO 8601 week and its year, e.g. Sunday
        // 2024-01-14 is in ISO week 2 and 2021-01-01 in week 53 of 2020.
        var year = ISOWeek.GetYear(now);
        var weekOfYear = ISOWeek.GetWeekOfYear(now);
        var firstDayOfYear = new DateTime(year, 1, 1);
        // The offset ranges from -2 to 4. A negative value moves back into the previous December,
        // to the Thursday that ends that year's last week.
        var daysOffset = DayOfWeek.Thursday - firstDayOfYear.DayOfWeek;

        var firstThursday = firstDayOfYear.AddDays(daysOffset);
        var cal = CultureInfo.CurrentCulture.Calendar;
        // The result is 1 when the Thursday falls in January. A December Thursday lies in the
        // previous year's last week and already stands one week before week 1, so weekNum is not
        // reduced. Example: January 1 on a Friday gives the Thursday of December 31; for ISO week
        // 1 that is plus 7 days, then minus 3, which is Monday January 4.
        var firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

        var weekNum = weekOfYear;
        if (firstWeek == 1)
        {
            weekNum--;
        }

        var result = firstThursday.AddDays(weekNum * 7);
        // Thursday minus three days is the Monday that starts the ISO week, at midnight, because
        // the calculation starts from January 1 at midnight.
        return result.AddDays(-3);

    }
    /// <summary>
    /// Floors the date to the start of its group of numberOfUnits units. A numberOfUnits of 0
    /// throws DivideByZeroException, and a resolution with no case returns the input unchanged.
    /// </summary>
    public static DateTime ReduceByTimeResolution(this DateTime dateTime, TimeResolution timeResolution, int numberOfUnits = 1)
    {
        var dateTimeResult = dateTime;

        switch (timeResolution)
        {
            case TimeResolution.Minutes:
                // Example: 10:47:31.250 with 15 becomes 10:45:00.000.
                dateTimeResult = dateTime.AddMinutes(-(dateTime.Minute % numberOfUnits)).AddSeconds(-dateTime.Second).AddMilliseconds(-dateTime.Millisecond);
                break;
            case TimeResolution.Hours:
                // Example: 17:20 with 6 becomes 12:00.
                dateTimeResult = dateTime.AddHours(-(dateTime.Hour % numberOfUnits)).AddMinutes(-dateTime.Minute).AddSeconds(-dateTime.Second).AddMilliseconds(-dateTime.Millisecond);
                break;
            case TimeResolution.Days:
                // The remainder is taken on the zero-based day of the month. Example: day 17 with 5
                // goes back 1 day to day 16 at midnight (groups start on days 1, 6, 11, 16, ...).
                dateTimeResult = dateTime.AddDays(-((dateTime.Day - 1) % numberOfUnits)).Date;
                break;
            case TimeResolution.Weeks:
                var firstDayOfWeek = dateTime.FirstDayOfDateWeek();
                // The remainder is taken on the zero-based ISO week of the year, so each date goes
                // to the Monday that starts its group of weeks.
                dateTimeResult = firstDayOfWeek.AddDays(-7 * ((ISOWeek.GetWeekOfYear(dateTime) - 1) % numberOfUnits));
                break;
            case TimeResolution.Months:
                // Months are grouped from January. With 3, groups start in January, April, July
                // and October, so an August date goes back one month to July 1.
                dateTimeResult = dateTime.AddDays(1 - dateTime.Day).AddMonths(-((dateTime.Month - 1) % numberOfUnits)).Date;
                break;
            case TimeResolution.Years:
                // The unary minus applies before %, and C# keeps the dividend's sign, so this goes
                // back Year % n years. Example: a year ending in 7 with 10 goes back 7 years to a
                // year ending in 0, on January 1.
                dateTimeResult = dateTime.AddDays(1 - dateTime.DayOfYear).AddYears(-dateTime.Year % numberOfUnits).Date;
                break;
        }

        return dateTimeResult;
    }

    /// <summary>
    /// Deep copy through FastDeepCloner, copying by properties rather than fields.
    /// </summary>
    public static T Clone<T>(this T entity) => (T)DeepCloner.Clone(entity!, FieldType.PropertyInfo);

    /// <summary>
    /// Strict mode rejects equal neighbours and non-strict mode accepts them. Example: [1,2,2]
    /// ascending is false when strict and true otherwise. Arrays with zero or one element return
    /// true.
    /// </summary>
    public static bool IsOrdered<T>(this T[] array, bool ascending, bool strict) where T : IComparable<T>
    {
        for (var i = 0; i < array.Length - 1; i++)
        {
            var result = array[i].CompareTo(array[i + 1]);
            if (strict)
            {
                if (ascending && result >= 0 || !ascending && result <= 0)
                {
                    return false; // If the values are not in strict ascending or descending order, return false
                }
            }
            else
            {
                if (ascending && result > 0 || !ascending && result < 0)
                {
                    return false; // If the values are not in ascending or descending order, return false
                }
            }
        }
        return true; // If the loop completes without returning false, the values are in the specified order
    }

    /// <summary>
    /// Walks only the single InnerException chain, starting with ex itself, and returns true at the
    /// first exception of the type that passes the filter. A null ex returns false.
    /// </summary>
    public static bool HasExceptionOfType<TException>(this Exception? ex, Func<TException, bool>? filter = null) where TException : Exception
    {
        while (ex is not null)
        {
            if (ex is TException typedException && (filter == null || filter(typedException)))
            {
                return true;
            }

            ex = ex.InnerException;
        }
        return false;
    }

    public static async IAsyncEnumerable<List<T>> BatchAsync<T>(this IAsyncEnumerable<T> source, int batchSize, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The body is an async iterator, so this check runs only when enumeration starts, not when
        // the method is called.
        if (batchSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(batchSize));
        }

        var batch = new List<T>(batchSize);

        await foreach (var item in source.WithCancellation(cancellationToken))
        {
            batch.Add(item);
            if (batch.Count >= batchSize)
            {
                yield return batch;
                // A new list follows each yield, so callers may keep earlier batches. Example: 10
                // items with size 4 give batches of 4, 4 and 2.
                batch = new List<T>(batchSize);
            }
        }

        if (batch.Count > 0)
        {
            yield return batch;
        }
    }

    /// <summary>
    /// Blocks the calling thread until the whole sequence has been read. A null source yields an
    /// empty array.
    /// </summary>
    public static IList<T> Materialize<T>(this IAsyncEnumerable<T>? source) => source == null ? Array.Empty<T>() : source.ToListAsync().GetAwaiter().GetResult();

    #region Entities metadata

    /// <summary>
    /// Holds one accessor per entity type, shared across threads. GetOrAdd may run the factory
    /// twice in a race, but only one result is stored.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, TypeAccessor> _typeAccessorCache = new();

    public static string GenerateSqlFilter(Type entityType, Filter filter)
    {
        if (filter is null)
        {
            return string.Empty;
        }

        if (filter.Fields is null)
        {
            // A null compared with Equal or NotEqual becomes IS NULL or IS NOT NULL. Example:
            // Status, NotEqual and null give "Status" IS NOT NULL.
            var @operator = filter.Value is null && filter.Operator is BooleanOperator.Equal or BooleanOperator.NotEqual
                ? (filter.Operator == BooleanOperator.Equal ? " IS " : " IS NOT ")
                : filter.Operator.ToMathOperatorString();
            var value = FormatSqlValue(entityType, filter.Value);
            // The property is written as a double-quoted identifier, with embedded double quotes
            // doubled.
            return $"\"{filter.Property?.Replace("\"", "\"\"")}\"{@operator}{value}";
        }

        if (filter.Operator != BooleanOperator.And && filter.Operator != BooleanOperator.Or)
        {
            throw new Exception("Compound filters must contain valid logic operator");
        }

        // Each child is rendered recursively, and the joined result is always wrapped in
        // parentheses. An empty Fields list gives "()".
        IList<string> filters = new List<string>();
        foreach (var item in filter.Fields)
        {
            filters.Add(GenerateSqlFilter(entityType, item));
        }

        return filter.Operator == BooleanOperator.Or ? "(" + string.Join(" OR ", filters) + ")" : "(" + string.Join(" AND ", filters) + ")";
    }

    private static string FormatSqlValue(Type entityType, object value)
    {
        if (value == null)
        {
            return "NULL";
        }

        // Enums are written as their quoted member names, not their numbers. This check runs
        // before the string checks.
        if (value.GetType().IsEnum)
        {
            return $"'{value}'";
        }

        var accessor = _typeAccessorCache.GetOrAdd(entityType, TypeAccessor.Create);

        // A string equal to a member name of the entity type is written as a quoted column
        // identifier, so the leaf compares two columns rather than a column and a literal.
        if (value is string stgValue && accessor.GetMembers().Any(m => m.Name == stgValue))
        {
            return $"\"{stgValue}\"";
        }

        // Numbers and booleans use the invariant culture, so decimals always use a dot.
        // ToUniversalTime treats an Unspecified DateTime as local time.
        return value switch
        {
            string stringValue => QuoteSqlLiteral(stringValue),
            bool or byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToString(value, CultureInfo.InvariantCulture),
            // Dates are written as SqlVisitor writes them: UTC, invariant culture.
            DateTime dateTime => QuoteSqlLiteral(dateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)),
            _ => QuoteSqlLiteral(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty)
        };
    }

    /// <summary>
    /// Single quotes are doubled, so it's becomes 'it''s'.
    /// </summary>
    private static string QuoteSqlLiteral(string text) => $"'{text.Replace("'", "''")}'";

    /// <summary>
    /// Returns only the column list, with no ORDER BY keyword. Example: [Name Asc, Age Desc] gives
    /// "Name" ASC, "Age" DESC. Null entries are skipped, and an empty or null sort gives an empty
    /// string.
    /// </summary>
    public static string GenerateSqlSort(Sort? sort)
    {
        if (sort?.PropertiesSort == null || sort.PropertiesSort.Length == 0)
        {
            return string.Empty;
        }

        var sortClauses = new List<string>();

        foreach (var propertySort in sort.PropertiesSort)
        {
            if (propertySort == null)
            {
                continue;
            }

            var direction = propertySort.SortDirection switch
            {
                SortDirectionEnum.Asc => "ASC",
                SortDirectionEnum.Desc => "DESC",
                _ => throw new ArgumentOutOfRangeException(nameof(propertySort.SortDirection), propertySort.SortDirection, "Unsupported sort direction.")
            };

            sortClauses.Add($"\"{propertySort.Name?.Replace("\"", "\"\"")}\" {direction}");
        }

        return string.Join(", ", sortClauses);
    }
    #endregion
}
