/*
 * Describes a sort as an array of property name and direction pairs; directions serialize to JSON
 * as enum names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SELDANOR.Framework.Common.Types;

public class PropertySort
{
    public PropertySort(string name, SortDirectionEnum sortDirection)
    {
        this.Name = name;
        this.SortDirection = sortDirection;
    }

    public string Name { get; private set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public SortDirectionEnum SortDirection { get; private set; }
}

public class Sort
{
    public Sort()
    { }

    /// <summary>
    /// Newtonsoft.Json builds Sort through this constructor, wrapping the name and sortDirection it
    /// binds into a one-entry array.
    /// </summary>
    [JsonConstructor]
    public Sort(string name, SortDirectionEnum sortDirection)
    {
        this.PropertiesSort = new PropertySort[1];
        this.PropertiesSort[0] = new PropertySort(name, sortDirection);
    }

    public Sort(PropertySort[] propertiesSort)
    {
        this.PropertiesSort = propertiesSort;
    }

    public PropertySort[] PropertiesSort { get; set; }
}
