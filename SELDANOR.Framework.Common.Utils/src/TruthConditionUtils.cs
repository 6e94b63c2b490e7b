using SELDANOR.Framework.Common.Types;
using System.Data;

namespace SELDANOR.Framework.Common.Utils;

    /// <summary>
    /// Expands a nested Filter into every combination of leaf truths and evaluates the filter for
    /// each combination.
    /// </summary>
    public static class TruthConditionUtils
    {

        /// <summary>
        /// the argument type depends on the condition that these columns will be evaluated through a predetermined function,
        /// </summary>
        public class TruthTableParam
        {
            public string Property { get; set; }
            public BooleanOperator Operator { get; set; }
            public Object Value { get; set; }
            public bool Truth { get; set; }
        }

        /// <summary>
        /// Creates a truth table for a filter, where the first columns represents the parameters of the filter (Property, Operator, Value)
        /// and the last column is whether that leafnode in the filter is true or false against the field values, that are available in the first
        /// columns as a row
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IDictionary<IDictionary<object, bool>, bool> ToRowAndTruthMap(this Filter filter)
        {
            IDictionary<IDictionary<object, bool>, bool> rowAndTruthMap = new Dictionary<IDictionary<object, bool>, bool>();

            var truthtable = filter.ToTruthTable();
            foreach (DataRow row in truthtable.Rows)
            {
                Dictionary<object, bool> rowOperandAndTruthMap = new Dictionary<object, bool>();
                foreach (DataColumn column in truthtable.Columns)
                {
                    var truthTableParam = ((TruthTableParam)row[column]);
                    // Keys are anonymous objects, which compare by value, so GetRowTruth can
                    // rebuild an equal key from a leaf filter and find its truth.
                    rowOperandAndTruthMap.Add(new { property = truthTableParam.Property, operand = truthTableParam.Operator, value = truthTableParam.Value }, truthTableParam.Truth);
                }
                var truth = filter.GetRowTruth(rowOperandAndTruthMap);
                rowAndTruthMap[rowOperandAndTruthMap] = truth;
            }
            return rowAndTruthMap;
        }

        private static bool GetRowTruth(this Filter filter, Dictionary<object, bool> rowParamOperandAndTruthMap)
        {
            if (filter.Fields == null)
            {
                // The Value is cast to object so the anonymous type matches the one used when the
                // map was built; a different member type would make the lookup always miss.
                if (!rowParamOperandAndTruthMap.TryGetValue(new { property = filter.Property, operand = filter.Operator, value = (object)filter.Value }, out bool truth))
                {
                    throw new Exception("Trying to Evaluate a filter with invalid params");
                }
                return truth;
            }
            var _operator = filter.Operator;
            // The first child seeds the result; each later child is combined by AndAlso, and any
            // other operator is treated as OR.
            Boolean? truthInProcess = null;     //since this is a nested call (recursion), this var refers to the truth up to the rows of the truth table where its possibly to evaluate
            foreach (Filter _filter in filter.Fields)
            {
                var rowFilterTruth = _filter.GetRowTruth(rowParamOperandAndTruthMap);

                if (truthInProcess == null)
                {
                    truthInProcess = rowFilterTruth;
                }
                else
                {
                    truthInProcess = _operator switch
                    {
                        BooleanOperator.AndAlso => _filter.GetRowTruth(rowParamOperandAndTruthMap) ? truthInProcess.Value : false,
                        _ => (_filter.GetRowTruth(rowParamOperandAndTruthMap) ? true : truthInProcess.Value)
                    };
                }
            }

            // A filter with an empty Fields list leaves the result null, so Value throws here.
            return truthInProcess.Value;

        }
        private static DataTable ToTruthTable(this Filter filter)
        {
            // Leaves are deduplicated by property, operator and value, the key GetRowTruth looks up.
            var _params = filter.ToTruthTableParams().DistinctBy(x => $"{x.Property}.{x.Operator}.{x.Value}").ToArray();
            var conditionCount = _params.Count();
            // One row per combination, 2^n rows; for example 3 leaves give 8 rows, so the table
            // grows quickly with leaf count.
            int rowCount = Convert.ToInt32(Math.Pow(2, conditionCount));

            DataTable table = new();
            //define the first columns (the parameters on the filter)
            for (int i = 0; i < conditionCount; i++)
            {
                var filterParams = _params[i];
                DataColumn column = new DataColumn($"{filterParams.Property}.{filterParams.Operator}.{filterParams.Value}")
                {
                    DataType = typeof(TruthTableParam)
                };
                table.Columns.Add(column);
            }

            for (var i = 0; i < rowCount; i++)
            {
                DataRow row = table.NewRow();
                for (var j = 0; j < conditionCount; j++)
                {
                    var columnName = table.Columns[j].ColumnName;
                    // Column j flips every rowCount / 2^(j+1) rows; with 8 rows, column 0 flips
                    // every 4, column 1 every 2, column 2 every row, so the rows list all
                    // combinations starting from all true.
                    var valueJump = rowCount / Convert.ToInt32(Math.Pow(2, j + 1));
                    var conditionParam = _params[j];
                    TruthTableParam param = new TruthTableParam()
                    {
                        Property = conditionParam.Property,
                        Operator = conditionParam.Operator,
                        Value = conditionParam.Value,
                        Truth = (i / valueJump) % 2 == 0
                    };
                    row[columnName] = param;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Yields the leaves depth-first in filter order, which sets the column order of the truth
        /// table.
        /// </summary>
        private static IEnumerable<TruthTableParam> ToTruthTableParams(this Filter filter)
        {
            if (filter.Fields == null)
            {
                TruthTableParam param = new TruthTableParam()
                {
                    Property = filter.Property,
                    Operator = filter.Operator,
                    Value = filter.Value
                };
                yield return param;
            }
            else
            {
                foreach (var _filter in filter.Fields)
                {
                    var filterParams = _filter.ToTruthTableParams();
                    foreach (var param in filterParams) { yield return param; }
                }
            }

        }
    }
