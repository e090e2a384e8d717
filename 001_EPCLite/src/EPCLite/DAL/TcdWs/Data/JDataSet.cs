/*
 * Mirrors a DataSet as a name plus a list of JTable objects. It can be built from a DataSet, or
 * from a data reader by reading each result set in turn, and ToDataSet rebuilds a DataSet from it.
 */
using System.Collections.Generic;
using System.Data;

namespace EPCLite.DAL.TcdWs.Data
{
    public class JDataSet
    {
        public string name { get; set; } = "";
        public List<JTable> tables { get; set; } = new List<JTable>();

        public JDataSet()
        {
        }

        public JDataSet(DataSet ds)
        {
            name = ds.DataSetName;
            foreach (DataTable data in ds.Tables)
            {
                tables.Add(new JTable(data));
            }
        }
        public JDataSet(IDataReader dr, string name, IList<string> tableNames)
        {
            this.name = name;
            int index = 0;
            // The do-while reads the current result set before calling NextResult, so at least one
            // table is always added. Missing names fall back to table0, table1 and so on; two
            // names for three result sets give the third table the name table2.
            do
            {
                var thisTableName = (tableNames != null && tableNames.Count > index) ? tableNames[index] : string.Format("table{0}", index);
                tables.Add(new JTable(dr, thisTableName));
                index++;
            } while (dr.NextResult());
        }

        public DataSet ToDataSet()
        {
            var ds = new DataSet();
            ds.DataSetName = name;
            foreach (JTable jtable in tables)
            {
                ds.Tables.Add(jtable.ToDataTable());
            }
            ds.AcceptChanges();
            return ds;
        }
    }
}
