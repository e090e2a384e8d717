/*
 * User record built from a DataRow with Id, UserName, ErpUserCode and ErpSalesEmployeeCode
 * columns. The parameterless constructor instead makes a placeholder with Id -1 and IsSignedIn
 * false.
 */
using System.Data;

namespace EPCLite
{
	public class Operator
	{
		public int Id { get; set; }
		public string UserName { get; set; }
		public string ErpUserCode { get; set; }
		public string ErpSalesEmployeeCode { get; set; }
        public bool IsSignedIn { get; set; }

		public static Operator Empty { get { return _empty; } }
		static Operator _empty = new Operator();

		public Operator()
		{
			Id = -1;
			UserName = "(Not Signed In)";
			ErpUserCode = "";
			ErpSalesEmployeeCode = "";
			IsSignedIn = false;
		}

		public Operator(DataRow row)
		{
			// Id is parsed from text, so a non-numeric value, or DBNull, which prints as an empty
			// string, throws FormatException.
			Id = int.Parse(row["Id"].ToString());
			UserName = row["UserName"].ToString();
			ErpUserCode = row["ErpUserCode"].ToString();
			ErpSalesEmployeeCode = row["ErpSalesEmployeeCode"].ToString();
			IsSignedIn = true;
		}
	}
}
