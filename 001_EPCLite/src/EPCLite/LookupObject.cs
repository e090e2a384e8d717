/*
 * Code and description pair, displayed by its description. It can be built from the first two
 * columns of a DataRow and found in a list by its code, ignoring case.
 */
using System.Collections.Generic;
using System.Data;

namespace EPCLite
{
	[System.Serializable]
	public class LookupObject
	{
		public string Code { get; set; }
		public string Description { get; set; }

		public override string ToString()
		{
			return Description;
		}

        public LookupObject() { }
		public LookupObject(string code, string description)
		{
			Code = code;
			Description = description;
		}
		public LookupObject(DataRow row) {
            Code = row[0].ToString();
            Description = row[1].ToString();
		}

        public static LookupObject Find(string code, IList<LookupObject> list)
        {
            foreach (var d in list)
            {
                // Returns the first match, or null if none matches; a null code argument or a null
                // Code in the list throws.
                if (d.Code.ToLowerInvariant() == code.ToLowerInvariant())
                    return d;
            }
            return null;
        }
    }
}
