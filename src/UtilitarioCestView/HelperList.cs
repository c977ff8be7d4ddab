/*
 * Maps DataTable rows onto new objects by matching column names to public property names.
 * ConvertToList is static and matches a column only when its name equals the property name in
 * upper case. ConvertTo and getObject match names ignoring case and strip some characters from the
 * text before converting. All of them create one object per row and leave unmatched properties at
 * their defaults.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Reflection;

namespace UtilitarioCestView
{
    public class HelperList
    {
        /// <summary>
        /// A DBNull cell sets the property to null. Any other value goes through Convert.ChangeType
        /// into the property's type, and a failing conversion throws out of the call.
        /// </summary>
        public static List<T> ConvertToList<T>(DataTable dt)
        {
            var columnNames =
                dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                    .ToList();

            var properties = typeof(T).GetProperties();

            return dt.AsEnumerable()
                .Select(row =>
                {
                    var objT = Activator.CreateInstance<T>();

                    foreach (var p in properties)
                    {
                        // A property named Cest matches a column named CEST but not one named
                        // Cest, since only the upper-cased property name is looked up.
                        if (columnNames.Contains(p.Name.ToUpper()))
                        {
                            var propertyInfo = objT.GetType().GetProperty(p.Name);
                            p.SetValue(objT, row[p.Name] == DBNull.Value ? null : Convert.ChangeType(row[p.Name],
                                propertyInfo.PropertyType));
                        }
                    }

                    return objT;
                }).ToList();
        }
        public List<T> ConvertTo<T>(DataTable datatable) where T : new()
        {
            List<T> list = new List<T>();
            try
            {
                List<string> columnsNames = new List<string>();
                foreach (DataColumn column in datatable.Columns)
                    columnsNames.Add(column.ColumnName);
                // A failure on any row is swallowed, so one bad cell yields an empty list rather
                // than partial results.
                list = datatable.AsEnumerable().ToList().ConvertAll<T>(row => getObject<T>(row, columnsNames));
            }
            catch
            {
                // The empty starting list is returned.
            }
            return list;
        }
        public T getObject<T>(DataRow row, List<string> columnsName) where T : new()
        {
            T obj = new T();

            try
            {
                string columnname = "";
                string value = "";
                PropertyInfo[] Properties = typeof(T).GetProperties();
                foreach (PropertyInfo objProperty in Properties)
                {
                    // Find returns null when no column matches, and the IsNullOrEmpty check then
                    // skips the property.
                    columnname = columnsName.Find(name => name.ToLower() == objProperty.Name.ToLower());
                    if (!string.IsNullOrEmpty(columnname))
                    {
                        value = row[columnname].ToString();
                        // Empty cell text, including DBNull, leaves the property at its default.
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (Nullable.GetUnderlyingType(objProperty.PropertyType) != null)
                            {
                                // For a nullable property the underlying type is used, and "$" and
                                // "," are stripped first, so "1,234" becomes 1234 for an int?
                                // property.
                                value = row[columnname].ToString().Replace("$", "").Replace(",", "");
                                objProperty.SetValue(obj, Convert.ChangeType(value, Type.GetType(Nullable.GetUnderlyingType(objProperty.PropertyType).ToString())), null);
                            }
                            else
                            {
                                // A non-nullable property only loses "%", so "15%" becomes 15 for
                                // an int property.
                                value = row[columnname].ToString().Replace("%", "");
                                objProperty.SetValue(obj, Convert.ChangeType(value, Type.GetType(objProperty.PropertyType.ToString())), null);
                            }
                        }

                    }
                }
                return obj;
            }
            catch
            {
                // A conversion failure is passed on rather than returning a partly filled object.
                throw;
            }
        }
    }
}
