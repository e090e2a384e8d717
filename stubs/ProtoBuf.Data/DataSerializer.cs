// Stand-in for the protobuf-net-data package (not served by the registry): writes and reads
// DataSets and DataTables as protobuf messages, built on the protobuf-net package.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ProtoBuf;

namespace ProtoBuf.Data
{
    public static class DataSerializer
    {
        public static void Serialize(Stream stream, DataSet dataSet)
        {
            var set = new SetMessage();
            foreach (DataTable table in dataSet.Tables)
                set.Tables.Add(ToMessage(table));
            Serializer.Serialize(stream, set);
        }

        public static void Serialize(Stream stream, DataTable dataTable)
        {
            var set = new SetMessage();
            set.Tables.Add(ToMessage(dataTable));
            Serializer.Serialize(stream, set);
        }

        public static DataSet DeserializeDataSet(Stream stream)
        {
            var ds = new DataSet();
            foreach (var table in Serializer.Deserialize<SetMessage>(stream).Tables)
                ds.Tables.Add(FromMessage(table));
            return ds;
        }

        public static DataTable DeserializeDataTable(Stream stream)
        {
            return FromMessage(Serializer.Deserialize<SetMessage>(stream).Tables[0]);
        }

        static TableMessage ToMessage(DataTable table)
        {
            var msg = new TableMessage { Name = table.TableName };
            foreach (DataColumn col in table.Columns)
                msg.Columns.Add(new ColumnMessage { Name = col.ColumnName, Type = col.DataType.FullName });
            foreach (DataRow row in table.Rows)
            {
                var r = new RowMessage();
                foreach (DataColumn col in table.Columns)
                    r.Values.Add(ToValue(row[col]));
                msg.Rows.Add(r);
            }
            return msg;
        }

        static DataTable FromMessage(TableMessage msg)
        {
            var table = new DataTable(msg.Name ?? "");
            foreach (var col in msg.Columns)
                table.Columns.Add(col.Name, Type.GetType(col.Type) ?? typeof(string));
            foreach (var r in msg.Rows)
            {
                var values = new object[table.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = FromValue(r.Values[i], table.Columns[i].DataType);
                table.Rows.Add(values);
            }
            table.AcceptChanges();
            return table;
        }

        static ValueMessage ToValue(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _: return new ValueMessage { IsNull = true };
                case Guid g: return new ValueMessage { Bytes = g.ToByteArray() };
                case byte[] b: return new ValueMessage { Bytes = b };
                case bool b: return new ValueMessage { Bool = b };
                case double d: return new ValueMessage { Double = d };
                case float f: return new ValueMessage { Double = f };
                case DateTime t: return new ValueMessage { Long = t.Ticks };
                case decimal m: return new ValueMessage { Text = m.ToString(CultureInfo.InvariantCulture) };
                case string s: return new ValueMessage { Text = s };
                case IConvertible c when value.GetType().IsPrimitive: return new ValueMessage { Long = c.ToInt64(CultureInfo.InvariantCulture) };
                default: return new ValueMessage { Text = Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
        }

        static object FromValue(ValueMessage v, Type type)
        {
            if (v.IsNull) return DBNull.Value;
            if (type == typeof(Guid)) return new Guid(v.Bytes);
            if (type == typeof(byte[])) return v.Bytes ?? new byte[0];
            if (type == typeof(bool)) return v.Bool;
            if (type == typeof(double) || type == typeof(float)) return Convert.ChangeType(v.Double, type);
            if (type == typeof(DateTime)) return new DateTime(v.Long);
            if (type == typeof(string)) return v.Text ?? "";
            if (type == typeof(decimal)) return decimal.Parse(v.Text, CultureInfo.InvariantCulture);
            if (type.IsPrimitive) return Convert.ChangeType(v.Long, type, CultureInfo.InvariantCulture);
            return Convert.ChangeType(v.Text, type, CultureInfo.InvariantCulture);
        }

        [ProtoContract]
        class SetMessage
        {
            [ProtoMember(1)] public List<TableMessage> Tables { get; set; } = new List<TableMessage>();
        }

        [ProtoContract]
        class TableMessage
        {
            [ProtoMember(1)] public string Name { get; set; }
            [ProtoMember(2)] public List<ColumnMessage> Columns { get; set; } = new List<ColumnMessage>();
            [ProtoMember(3)] public List<RowMessage> Rows { get; set; } = new List<RowMessage>();
        }

        [ProtoContract]
        class ColumnMessage
        {
            [ProtoMember(1)] public string Name { get; set; }
            [ProtoMember(2)] public string Type { get; set; }
        }

        [ProtoContract]
        class RowMessage
        {
            [ProtoMember(1)] public List<ValueMessage> Values { get; set; } = new List<ValueMessage>();
        }

        [ProtoContract]
        class ValueMessage
        {
            [ProtoMember(1)] public bool IsNull { get; set; }
            [ProtoMember(2)] public string Text { get; set; }
            [ProtoMember(3)] public long Long { get; set; }
            [ProtoMember(4)] public double Double { get; set; }
            [ProtoMember(5)] public bool Bool { get; set; }
            [ProtoMember(6)] public byte[] Bytes { get; set; }
        }
    }
}
