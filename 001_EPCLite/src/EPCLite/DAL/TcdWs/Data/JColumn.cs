/*
 * Describes one column as a name plus a type tag, so table schemas can be carried as plain
 * strings. Two static maps translate between twelve .NET types and their tag strings. The
 * constructors read a DataColumn or a data reader column into tag form, and ToDataColumn rebuilds
 * a DataColumn from it. A type or tag outside the maps throws KeyNotFoundException in either
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EPCLite.DAL.TcdWs.Data
{
    public class JColumn
    {
        public string name { get; set; } = "";
        public string type { get; set; } = "";
        static Dictionary<Type, string> createTypes2StringMap()
        {
            var dict = new Dictionary<Type, string>();
            dict[typeof(int)] = "int32";
            dict[typeof(Int64)] = "int64";
            // Byte is unsigned, so the "int8" tag carries values 0 to 255, not sbyte.
            dict[typeof(Byte)] = "int8";
            dict[typeof(Int16)] = "int16";
            dict[typeof(bool)] = "bool";
            dict[typeof(Guid)] = "guid";
            dict[typeof(string)] = "string";
            dict[typeof(DateTime)] = "datetime";
            dict[typeof(decimal)] = "decimal";
            dict[typeof(double)] = "double";
            dict[typeof(float)] = "float";
            dict[typeof(byte[])] = "binary";
            return dict;
        }
        static Dictionary<string, Type> createString2TypeMap()
        {
            var dict = new Dictionary<string, Type>();
            dict["int32"] = typeof(int);
            dict["int64"] = typeof(Int64);
            dict["int8"] = typeof(Byte);
            dict["int16"] = typeof(Int16);
            dict["bool"] = typeof(bool);
            dict["guid"] = typeof(Guid);
            dict["string"] = typeof(string);
            dict["datetime"] = typeof(DateTime);
            dict["decimal"] = typeof(decimal);
            dict["double"] = typeof(double);
            dict["float"] = typeof(float);
            dict["binary"] = typeof(byte[]);
            return dict;
        }
        /// <summary>
        /// The two maps must stay exact mirrors of each other, or a column would not round-trip
        /// through ToDataColumn.
        /// </summary>
        static Dictionary<Type, string> Type2String = createTypes2StringMap();
        static Dictionary<string, Type> String2Type = createString2TypeMap();

        public JColumn() { }
        public JColumn(DataColumn column)
        {
            name = column.ColumnName;
            type = Type2String[column.DataType];
        }
        public JColumn(IDataReader dr, int colIndex)
        {
            name = dr.GetName(colIndex);
            type = Type2String[dr.GetFieldType(colIndex)];
        }

        /// <summary>
        /// The tag lookup is case-sensitive: "Int32" would throw where "int32" works.
        /// </summary>
        public DataColumn ToDataColumn()
        {
            return new DataColumn
            {
                ColumnName = name,
                DataType = String2Type[type],
            };
        }
    }
}
