/*
 * Mirrors one DataTable as a name, a list of JColumn descriptions and each row as an object array
 * in column order. It is built from a DataTable or from the current result set of a data reader,
 * and ToDataTable rebuilds a typed DataTable.
 */
using System.Collections.Generic;
using System.Data;

namespace EPCLite.DAL.TcdWs.Data
{
    public class JTable
    {
        public string name { get; set; } = "";
        public List<JColumn> columns { get; set; } = new List<JColumn>();
        public List<object[]> values { get; set; } = new List<object[]>();

        public JTable()
        {
        }
        public JTable(DataTable data)
        {
            this.name = data.TableName;
            foreach(DataColumn col in data.Columns) {
                this.columns.Add(new JColumn(col));
            }
            this.values = new List<object[]>();
            foreach(DataRow row in data.Rows) {
                // ItemArray yields the row's values in column order, with DBNull.Value for empty
                // cells.
                values.Add(row.ItemArray);
            }
        }
        public JTable(IDataReader dr, string tableName)
        {
            this.name = tableName;
            var max = dr.FieldCount;
            for (int index = 0; index < max; index++)
            {
                this.columns.Add(new JColumn(dr, index));
            }
            this.values = new List<object[]>();
            // Reads only to the end of the current result set; moving to the next one is left to
            // the caller. Each row gets a new array because GetValues fills the given array in
            // place.
            while (dr.Read())
            {
                object[] rowValues = new object[max];
                dr.GetValues(rowValues);
                this.values.Add(rowValues);
            }
        }

        public DataTable ToDataTable()
        {
            var dt = new DataTable();
            dt.TableName = this.name;
            foreach(var col in columns) {
                dt.Columns.Add(col.ToDataColumn());
            }
            dt.AcceptChanges();
            dt.BeginLoadData();
            for (var index = 0; index < values.Count; index++)
            {
                // Rows.Add assigns values by position, so each array must follow the column order
                // and must not hold more values than there are columns.
                dt.Rows.Add(values[index]);
            }
            // Marks the loaded rows Unchanged so they do not count as added rows.
            dt.AcceptChanges();
			return dt;
		}
    }
}
