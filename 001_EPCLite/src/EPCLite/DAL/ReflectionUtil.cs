using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace EPCLite.DAL
{
	public class ReflectionUtil
	{
		/// <summary>
		/// Populate a list of the specified type using the provided DataTable.
		/// The type must have a parameterless constructor.
		/// </summary>
		public static List<T> GetList<T>(DataTable data)
		{
			// Each row makes a new T, so T needs a public parameterless constructor.
			var list = new List<T>();
			foreach (DataRow row in data.Rows)
			{
				var obj = (T)System.Activator.CreateInstance(typeof(T));
				PopulateObject(obj, row);
				list.Add(obj);
			}
			return list;
		}

		/// <summary>
		/// Populate an object using the specified DataRow
		/// </summary>
		public static void PopulateObject(object obj, DataRow values)
		{
			foreach (PropertyInfo prop in obj.GetType().GetProperties())
			{
				// Columns are matched to property names; DBNull columns are skipped. A column type
				// that does not match the property throws.
				if (prop.CanWrite && 
					values.Table.Columns.Contains(prop.Name) &&
					!values.IsNull(prop.Name))
				{
					prop.SetValue(obj, values[prop.Name], null);
				}
			}

            // note: this will also set private properties and fields
			foreach (var priv in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase))
			{
                if (values.Table.Columns.Contains(priv.Name) && !values.IsNull(priv.Name))
                {
                    priv.SetValue(obj, values[priv.Name]);
                }
                // Also fills a private field named "_x" from a column named "x", which covers
                // backing fields of properties that have no setter.
                if (priv.IsPrivate && priv.Name.StartsWith("_") && values.Table.Columns.Contains(priv.Name.Substring(1)) && !values.IsNull(priv.Name.Substring(1)))
                {
                    priv.SetValue(obj, values[priv.Name.Substring(1)]);
                }
			}
		}
	}
}
