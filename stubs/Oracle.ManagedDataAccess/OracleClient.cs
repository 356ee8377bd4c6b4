// Stand-in for Oracle's driver and server (Oracle.ManagedDataAccess.Client), used by the tests and the example:
// no Oracle server can be had here. It holds only the members that boltonweb calls and hands the SQL to SQLite
// (Microsoft.Data.Sqlite). The connection string is SQLite's, "Data Source=<file>"; another database file beside
// that one is the Oracle schema of its name (SETT1.db for SETT1.). The Oracle SQL that the jobs send is answered
// as Oracle would: DUAL, NVL, TO_DATE, TO_CHAR(number, mask), ROWNUM = 1, bind variables such as :firm, a
// digit string compared with a number, and the empty string '' read as NULL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal readonly SqliteConnection moSqlite;

        public OracleConnection(string tcConnectionstring)
        {
            moSqlite = new SqliteConnection(new SqliteConnectionStringBuilder(tcConnectionstring) { Pooling = false }.ToString());
        }

        public ConnectionState State
        {
            get { return moSqlite.State; }
        }

        public void Open()
        {
            moSqlite.Open();
            string lcMain = Path.GetFullPath(moSqlite.DataSource);
            foreach (string lcFile in Directory.GetFiles(Path.GetDirectoryName(lcMain), "*.db"))
            {
                if (lcFile != lcMain)
                {
                    Execute("ATTACH DATABASE '" + lcFile.Replace("'", "''") + "' AS \"" + Path.GetFileNameWithoutExtension(lcFile) + "\"");
                }
            }
            Execute("CREATE TEMP VIEW DUAL AS SELECT 'X' AS DUMMY");
            moSqlite.CreateFunction("NVL", (object loValue, object loDefault) => IsNull(loValue) ? loDefault : loValue);
            moSqlite.CreateFunction("TO_DATE", (string tcDate, string tcMask) => tcDate == null ? null
                : DateTime.ParseExact(tcDate.Trim(), DateMask(tcMask), CultureInfo.InvariantCulture).ToString("yyyy-MM-dd"));
            moSqlite.CreateFunction("TO_CHAR", (object loValue, string tcMask) => IsNull(loValue) ? null : NumberToChar(loValue, tcMask));
            moSqlite.CreateFunction("TO_NUMBER", (object loValue) => IsNull(loValue) ? null : ToNumber(loValue));
        }

        public void Close()
        {
            moSqlite.Close();
        }

        public void Dispose()
        {
            moSqlite.Dispose();
        }

        private void Execute(string tcSql)
        {
            using (SqliteCommand loCommand = moSqlite.CreateCommand())
            {
                loCommand.CommandText = tcSql;
                loCommand.ExecuteNonQuery();
            }
        }

        private static bool IsNull(object loValue)
        {
            return loValue == null || loValue is DBNull;
        }

        // 'DD-MON-YYYY' -> "d-MMM-yyyy", 'MM/DD/YYYY' -> "M/d/yyyy": one or two digits, as Oracle reads them
        private static string DateMask(string tcMask)
        {
            return tcMask.ToUpperInvariant().Replace("YYYY", "yyyy").Replace("MM", "M").Replace("MON", "MMM").Replace("DD", "d");
        }

        // TO_CHAR(number, '999999'): right-aligned in the mask's width plus one place for the sign, '#' when it does not fit
        private static string NumberToChar(object loValue, string tcMask)
        {
            decimal lnValue = Convert.ToDecimal(ToNumber(loValue), CultureInfo.InvariantCulture);
            int lnPoint = tcMask.IndexOf('.');
            int lnDecimals = lnPoint < 0 ? 0 : tcMask.Length - lnPoint - 1;
            string lcDigits = Math.Abs(Math.Round(lnValue, lnDecimals)).ToString("F" + lnDecimals, CultureInfo.InvariantCulture);
            if (lcDigits.Split('.')[0].Length > (lnPoint < 0 ? tcMask.Length : lnPoint))
            {
                return new string('#', tcMask.Length + 1);
            }
            return ((lnValue < 0 ? "-" : "") + lcDigits).PadLeft(tcMask.Length + 1);
        }

        // Oracle's conversion of a character value to a number
        private static object ToNumber(object loValue)
        {
            if (!(loValue is string lcValue))
            {
                return loValue;
            }
            if (!decimal.TryParse(lcValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal lnValue))
            {
                // Oracle's driver reports ORA-01722 as an OracleException; this stub throws an
                // InvalidCastException with the same text.
                throw new InvalidCastException("ORA-01722: invalid number");
            }
            return (double)lnValue;
        }

        // The forms of Oracle SQL that SQLite reads otherwise
        internal static string Translate(string tcSql)
        {
            // WHERE ROWNUM = 1: the first row that passes the other conditions of that select
            string lcSql = Regex.Replace(tcSql, @"(?is)\bSELECT\b((?:(?!\bSELECT\b|\bUNION\b).)*?)\bWHERE\s+ROWNUM\s*=\s*1\b((?:(?!\bUNION\b|\bORDER\s+BY\b).)*)",
                "SELECT * FROM (SELECT${1}WHERE 1 = 1${2} LIMIT 1) ");
            // the empty string literal '' is NULL
            lcSql = Regex.Replace(lcSql, @"'(?:[^']|'')*'", loLiteral => loLiteral.Value == "''" ? "NULL" : loLiteral.Value);
            // a character value compared with a number is converted to a number
            return Regex.Replace(lcSql, @"(?i)\b(SUBSTR\s*\([^()]*\))(\s*(?:=|<>|!=|<=|>=|<|>)\s*-?\d)", "TO_NUMBER(${1})${2}");
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string tcName, object loValue)
        {
            ParameterName = tcName;
            Value = loValue;
        }

        public string ParameterName { get; }

        public object Value { get; }
    }

    public class OracleCommand
    {
        internal readonly string gcCommandtext;
        internal readonly OracleConnection moConnection;

        public OracleCommand(string tcSql, OracleConnection loConnection)
        {
            gcCommandtext = tcSql;
            moConnection = loConnection;
        }

        /// <summary>
        /// The real driver binds parameters by position unless BindByName is true; this stub
        /// ignores the flag and always binds by name.
        /// </summary>
        public bool BindByName { get; set; }

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();
    }

    public class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand moCommand;

        public OracleDataAdapter(string tcSql, OracleConnection loConnection) : this(new OracleCommand(tcSql, loConnection))
        {
        }

        public OracleDataAdapter(OracleCommand loCommand)
        {
            moCommand = loCommand;
        }

        // Adds the result's columns that the table lacks, untyped, then its rows; returns how many rows it added
        public int Fill(DataTable tbl)
        {
            // The stub runs on the connection as it stands and fails if it is closed, unlike
            // DbDataAdapter.Fill, which opens a closed connection and then closes it again.
            using (SqliteCommand loCommand = moCommand.moConnection.moSqlite.CreateCommand())
            {
                loCommand.CommandText = OracleConnection.Translate(moCommand.gcCommandtext);
                foreach (OracleParameter loParameter in moCommand.Parameters)
                {
                    loCommand.Parameters.AddWithValue(":" + loParameter.ParameterName.TrimStart(':'), loParameter.Value ?? DBNull.Value);
                }
                using (SqliteDataReader loReader = loCommand.ExecuteReader())
                {
                    for (int ln = 0; ln < loReader.FieldCount; ln++)
                    {
                        if (!tbl.Columns.Contains(loReader.GetName(ln)))
                        {
                            tbl.Columns.Add(loReader.GetName(ln), typeof(object));
                        }
                    }
                    int lnRows = 0;
                    while (loReader.Read())
                    {
                        DataRow loRow = tbl.NewRow();
                        for (int ln = 0; ln < loReader.FieldCount; ln++)
                        {
                            loRow[loReader.GetName(ln)] = loReader.GetValue(ln);
                        }
                        tbl.Rows.Add(loRow);
                        lnRows++;
                    }
                    return lnRows;
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
