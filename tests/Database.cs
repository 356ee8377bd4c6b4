using System;
using System.IO;
using Ldcommon;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Client;

namespace boltonweb.tests
{
    // A fresh database from src/schema.sql and the test's rows, in a folder of its own, with an output folder beside it
    internal sealed class Database
    {
        /// <summary>
        /// A new folder per Database keeps tests from sharing database or output files.
        /// </summary>
        public readonly string gcFolder = Path.Combine(Path.GetTempPath(), "boltonweb_test_" + Guid.NewGuid().ToString("N"));

        public Database(string tcSql)
        {
            Directory.CreateDirectory(gcFolder);
            Schema("boltonweb", tcSql);
        }

        public string Output => Path.Combine(gcFolder, "out");

        public string[] Lines(string tcName)
        {
            return File.ReadAllLines(Path.Combine(Output, tcName));
        }

        // another schema beside the main one, such as SETT1
        public void Schema(string tcName, string tcSql)
        {
            // With pooling off, the file is released when this block ends, before the stub opens
            // it and attaches the other .db files.
            using (SqliteConnection loSqlite = new SqliteConnection("Data Source=" + Path.Combine(gcFolder, tcName + ".db") + ";Pooling=False"))
            {
                loSqlite.Open();
                SqliteCommand loCommand = loSqlite.CreateCommand();
                // Every schema file gets the whole of schema.sql before the test's rows.
                loCommand.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) + tcSql;
                loCommand.ExecuteNonQuery();
            }
        }

        // the number of the line of a file under src/ that holds the text
        public static int Line(string tcFile, string tcText)
        {
            string[] laLines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", tcFile));
            // FindIndex gives -1 when no line holds the text, so 0 means not found.
            return Array.FindIndex(laLines, lcLine => lcLine.Contains(tcText)) + 1;
        }

        public ldclasslibrary Login()
        {
            ldclasslibrary loLogin = new ldclasslibrary { gcFirmnumber = "1", gcUserid = "TESTER" };
            // Open attaches the .db files present at that moment, so call Schema before Login.
            loLogin.gcConn = new OracleConnection("Data Source=" + Path.Combine(gcFolder, "boltonweb.db"));
            loLogin.gcConn.Open();
            return loLogin;
        }
    }
}
