/*
 * Converts between object lists and DataTables and gathers collection-valued properties.
 * ConvertIListToDataTable builds columns from selected public properties and copies each item's
 * values into rows. ConvertTo and CreateItem go the other way, creating each object and writing
 * column values into private fields named by convention. GetCollections and ToObservableCollection
 * are separate helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;


namespace Infrastructure.Core.Helpers
{
    public static class CollectionHelper
    {        
        /// Convert a List<T> to a DataTable.
        public static DataTable ConvertIListToDataTable<T>(this IList<T> data, params string[] propertiesToConvert)
        {
            var properties = TypeDescriptor.GetProperties(typeof(T));
            var table = new DataTable();
            // Names match ignoring case, and interface-typed properties are skipped. Column order
            // follows T's property order, not the order of the arguments, and passing no names
            // gives a table with no columns.
            var selectedProperties = properties.FilterByName(propertiesToConvert).ToArray();
            
            foreach (PropertyDescriptor prop in selectedProperties)
            {
                table.Columns.Add(prop.Name, prop.PropertyType);
            }
            // A null list still returns the table with its columns.
            if (data == null)
            {
                return table;
            }

            // One buffer is reused for every row because Rows.Add copies the values into the new
            // row.
            var values = new object[selectedProperties.Length];
            foreach (T item in data)
            {
                for (int i = 0; i < selectedProperties.Length; i++)
                {
                    values[i] = selectedProperties[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        private static IEnumerable<PropertyDescriptor> FilterByName(this PropertyDescriptorCollection properties, string[] selectedProperties)
        {
            foreach (PropertyDescriptor property in properties)
            {
                if (selectedProperties.Contains(property.Name, StringComparer.InvariantCultureIgnoreCase) && !property.PropertyType.IsInterface)
                {
                    yield return property;
                }
            }
        }

        public static ObservableCollection<T> ConvertTo<T>(IList<DataRow> rows)
        {
            ObservableCollection<T> list = null;

            // Returns null for null input, whereas ToObservableCollection returns an empty
            // collection.
            if (rows == null)
            {
                return null;
            }

            list = new ObservableCollection<T>();

            foreach (DataRow row in rows)
            {
                list.Add(CreateItem<T>(row));
            }

            return list;
        }

        public static ObservableCollection<T> ConvertTo<T>(DataTable table)
        {
            if (table == null)
            {
                return null;
            }

            var rows = new List<DataRow>();

            foreach (DataRow row in table.Rows)
            {
                rows.Add(row);
            }

            return ConvertTo<T>(rows);
        }

        public static T CreateItem<T>(DataRow row)
        {
            T item = default(T);

            if (row == null)
            {
                return item;
            }

            // T needs a public parameterless constructor.
            item = Activator.CreateInstance<T>();

            foreach (DataColumn column in row.Table.Columns)
            {
                // A column named "Name" maps to the field "myName" on the runtime type. GetField
                // with these flags does not find private fields declared in base classes, and the
                // column value, DBNull included, is assigned unchanged.
                string pName = string.Format("{0}{1}", "my", column.ColumnName);

                FieldInfo fieldInfo = item.GetType().GetField(pName, BindingFlags.Instance | BindingFlags.NonPublic);

                fieldInfo.SetValue(item, row[column.ColumnName]);
            }

            return item;
        }

        public static List<IEnumerable> GetCollections(object obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            var objType = obj.GetType();            
            var collections  = new List<IEnumerable>();

            foreach (var prop in objType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (typeof(IEnumerable).IsAssignableFrom(prop.PropertyType))
                {
                    var getter = prop.GetGetMethod();
                    // Skips static getters and indexers. String properties are included, since
                    // string implements IEnumerable.
                    if (!getter.IsStatic && getter.GetParameters().Length == 0)
                    {
                        var listValue = (IEnumerable)getter.Invoke(obj, null);
                        if (listValue != null)
                        {
                            collections.Add(listValue);
                        }
                    }
                }
            }

            return collections;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            var collection = new ObservableCollection<T>();

            if (enumerable == null)
            {
                return collection;
            }

            foreach (var item in enumerable)
            {
                collection.Add(item);
            }

            return collection;
        }
    }
}
