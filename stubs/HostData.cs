// Stand-in for the host program's data layer: the STATION rows live in one in-memory DataTable
// that the example and the tests fill, queried through the object mapper.
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Csla.WORMapper;

namespace Csla.WORMapper
{
    public static class DataQuery
    {
        /// <summary>
        /// Keeps the criteria text as it stands and puts each value in as a quoted literal.
        /// </summary>
        public static DataRow[] Select(DataTable table, string criteria, string orderBy, object[] values)
        {
            object[] literals = values.Select(Literal).ToArray();
            return table.Select(string.Format(CultureInfo.InvariantCulture, criteria, literals), orderBy);
        }

        private static object Literal(object value)
        {
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace ValviVik.ATR.BOL
{
    public class STATION
    {
        #region private fields
        private static readonly DataTable _table = CreateTable();
        private readonly DataRow _row;
        #endregion

        private STATION(DataRow row)
        {
            _row = row;
        }

        public static DataTable Table
        {
            get { return _table; }
        }

        public int CRIB
        {
            get { return (int)_row["CRIB"]; }
        }

        public string CRIBBIN
        {
            get { return (string)_row["CRIBBIN"]; }
        }

        public int BINQUANTITY
        {
            get { return (int)_row["BINQUANTITY"]; }
            set { _row["BINQUANTITY"] = value; }
        }

        public static IList<STATION> GetReadOnlyList(string criteria, string orderBy, params object[] values)
        {
            return DataQuery.Select(_table, criteria, orderBy, values).Select(row => new STATION(row)).ToList();
        }

        private static DataTable CreateTable()
        {
            DataTable table = new DataTable("STATION");
            table.Columns.Add("CRIB", typeof(int));
            table.Columns.Add("CRIBBIN", typeof(string));
            table.Columns.Add("BINQUANTITY", typeof(int));
            return table;
        }
    }
}

namespace ValviVik.ATR.Data
{
    public class AtrLiteTrans
    {
        public string CribBin { get; set; }
    }
}
