// Stand-in for the maker's catalogue service (MIROLIX.SCD): reads the rows of a named entity (a table of
// the database) whose columns equal the given "scdvar_<Column>" filters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROLIX.Core.Entities.Base;

namespace MIROLIX.SCD
{
    public class Core
    {
        public Result Result { get; set; } = new Result();

        public DataTable ReadEntityValues(string entity, Dictionary<string, object> filters)
        {
            Result = new Result();
            try
            {
                List<string> conditions = new List<string>();
                List<object> values = new List<object>();
                foreach (KeyValuePair<string, object> filter in filters.Where(f => f.Key.StartsWith("scdvar_")))
                {
                    conditions.Add(string.Format("[{0}] = @p{1}", filter.Key.Substring(7), values.Count));
                    values.Add(filter.Value);
                }
                string sql = "SELECT * FROM [" + entity + "]" + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
                return MIROLIX.Core.Data.Database.Select(sql, values.ToArray());
            }
            catch (Exception ex)
            {
                Result.HasError = true;
                Result.Exception = ex;
                return null;
            }
        }
    }
}
