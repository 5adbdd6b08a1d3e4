/*
 * Extension methods that convert between ADO.NET tables and other shapes. A DataTable can be read
 * as dynamic row objects, turned into a typed list, or built from a typed list. A DataRow can
 * become a string dictionary, JSON, or an MD5 digest, and a DataSet can be wrapped as an
 * EndpointResponse. MD5 first runs the row through ToDictonary and then serializes that
 * dictionary, so the column exclusions and the stringified values decide the digest.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Peltebex.XporterOnDemand.Client.Models;
using Peltebex.XporterOnDemand.Client;

public static class DataTableX
{
    /// <summary>
    /// Returns null for a table with no rows; otherwise returns a dynamic view of the first row.
    /// </summary>
    public static object FirstRow(this DataTable table)
    {
        return table
            .AsDynamicEnumerable()
            .FirstOrDefault();
    }

    public static IEnumerable<object> AsDynamicEnumerable(this DataTable table)
    {
        return table
            .AsEnumerable()
            .Select(row => new DynamicRow(row));
    }

    /// <summary>
    /// DBNull cells are kept, not skipped, because DBNull is not null; its ToString gives an empty
    /// string, so such a column maps to "".
    /// </summary>
    public static Dictionary<string, string> ToDictonary(this DataRow row, List<string> excludeColumns = null)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        foreach (DataColumn c in row.Table.Columns)
        {
            object value = row[c];
            if (value != null)
            {
                // Exclusion ignores case, so excluding "id" also drops a column named "ID".
                if (!(excludeColumns != null && excludeColumns.Contains(c.ColumnName, StringComparer.InvariantCultureIgnoreCase)))
                {
                    dic[c.ColumnName] = value.ToString();
                }
            }
        }
        return dic;
    }

    public static string ToJson(this DataRow row)
    {
        return JsonConvert.SerializeObject(row);
    }

    /// <summary>
    /// Each member name is treated as a column name. An unknown name returns false, so the dynamic
    /// binder throws at the call site. Reads give the raw cell value, including DBNull.
    /// </summary>
    private sealed class DynamicRow : DynamicObject
    {
        private readonly DataRow _row;

        internal DynamicRow(DataRow row) { _row = row; }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            bool success = _row.Table.Columns.Contains(binder.Name);
            result = success ? _row[binder.Name] : null;
            return success;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            bool success = _row.Table.Columns.Contains(binder.Name);
            if (success)
            {
                // Writes go into the underlying DataRow, so the change is visible in the table
                // itself.
                _row[binder.Name] = value;
            }
            return success;
        }
    }


    public static string MD5(this DataRow row, List<string> excludeColumns = null)
    {
        // Serializing the dictionary rather than the row means excluded columns do not affect the
        // digest.
        return Peltebex.XporterOnDemand.Client.Utils.MD5(JsonConvert.SerializeObject(row.ToDictonary(excludeColumns)));
    }

    /// <summary>
    /// Adds one column for each property that TypeDescriptor reports for T. Nullable property types
    /// are unwrapped because DataColumn stores the underlying type. For example, int? Age gives an
    /// int column, and a null Age is stored as DBNull.
    /// </summary>
    public static DataTable ToDataTable<T>(this IList<T> data, string tablename)
    {
        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
        DataTable table = new DataTable(tablename);

        foreach (PropertyDescriptor prop in properties)
        {
            table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
        }

        foreach (T item in data)
        {
            DataRow row = table.NewRow();
            foreach (PropertyDescriptor prop in properties)
            {
                row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
            }
            table.Rows.Add(row);
        }

        return table;
    }
    
    /// <summary>
    /// Public properties and fields are matched to columns by name. Members with no matching column
    /// are left untouched.
    /// </summary>
    public static List<T> ToList<T>(this DataTable table) where T : class, new()
    {
        try
        {
            List<T> list = new List<T>();

            // The instance is only used to get the member lists and is not added to the result.
            var instance = new T();
            var properties = instance.GetType().GetProperties().Where(w => table.Columns[w.Name] != null).ToList();
            var fields = instance.GetType().GetFields().Where(w => table.Columns[w.Name] != null).ToList();

            foreach (var row in table.AsEnumerable())
            {
                T obj = new T();

                foreach (var pro in properties)
                {
                    try
                    {
                        // If a conversion fails, for example DBNull into an int property, the
                        // exception is swallowed and the member keeps its default value.
                        pro.SetValue(obj, Convert.ChangeType(row[pro.Name], pro.PropertyType), null);
                    }
                    catch
                    {

                    }
                }

                foreach (var field in fields)
                {
                    try
                    {
                        field.SetValue(obj, Convert.ChangeType(row[field.Name], field.FieldType));
                    }
                    catch
                    {

                    }
                }

                list.Add(obj);
            }

            return list;
        }
        catch
        {
            // Any other failure makes the whole method return null instead of a partial list.
            return null;
        }
    }

    public static EndpointResponse ToEndpointResponse(this DataSet ds)
    {
        return new EndpointResponse() { DataSet = ds };
    }
}
