// The library's example: makes a sample database (src/schema.sql and example/sample.sql) in SQLite, which the
// Oracle stand-in serves, and runs the three jobs of boltfreectcl on it, printing what each returned and wrote.
using System;
using System.Data;
using System.IO;
using boltonweb;
using Ldcommon;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Client;

// The first argument sets the output folder; otherwise a new temp folder name is made unique with
// a GUID in "N" form, which is 32 hex digits with no hyphens.
string lcOutput = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "boltonweb_" + Guid.NewGuid().ToString("N"));
string lcDatabase = Path.Combine(Path.GetTempPath(), "boltonweb_db_" + Guid.NewGuid().ToString("N"), "boltonweb.db");
// SQLite creates the database file itself but not missing folders, so the folder is made first.
Directory.CreateDirectory(Path.GetDirectoryName(lcDatabase));
using (SqliteConnection loSqlite = new SqliteConnection("Data Source=" + lcDatabase))
{
    loSqlite.Open();
    SqliteCommand loCommand = loSqlite.CreateCommand();
    // Both scripts are joined into one command text and run together, and they are read from the
    // build output folder, so they must be copied there.
    loCommand.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"))
        + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql"));
    loCommand.ExecuteNonQuery();
}
Console.WriteLine("Output folder: " + lcOutput);
boltfreectcl loBolt = new boltfreectcl();
// A fixed date keeps the output repeatable; the stock file's range runs from 30 days before this
// date to this date.
DateTime ldToday = new DateTime(2026, 12, 11);

// Each job gets a fresh login, so the message that Report prints comes only from that job.
ldclasslibrary loLogin = Login();
loBolt.Boltonweb_Stockfile("", ldToday, lcOutput, 0, "", out DataTable tblFilename, out _, 0, 0, out _, 0, 0, loLogin, "", 0, out _,
    "hold.txt", 0, 0, "coll.txt", ldToday.AddDays(-30), ldToday, 0, 0);
// A null table means no files are listed.
Report("Boltonweb_Stockfile", loLogin, tblFilename == null ? new string[0] : Filenames(tblFilename));

loLogin = Login();
loBolt.dealermapping(0, 1, "", 0, 0, ldToday, ldToday, lcOutput, "map.txt", loLogin, out tblFilename, ldToday, 0, 1, "", "", 0, 0);
Report("dealermapping", loLogin, tblFilename == null ? new string[0] : Filenames(tblFilename));

loLogin = Login();
// This job returns its two file paths through out strings instead of a table.
loBolt.Clientexportenabled(lcOutput, loLogin, 1, "", 1, "", out string lcProductfile, "0", 0, ldToday, ldToday, 0, 1, 0, out string lcTrdstatfile);
Report("Clientexportenabled", loLogin, new[] { lcProductfile, lcTrdstatfile });

ldclasslibrary Login()
{
    ldclasslibrary loNew = new ldclasslibrary { gcFirmnumber = "1", gcUserid = "ADMIN" };
    // The connection string names the SQLite file created above.
    loNew.gcConn = new OracleConnection("Data Source=" + lcDatabase);
    loNew.gcConn.Open();
    return loNew;
}

static string[] Filenames(DataTable tbl)
{
    string[] laNames = new string[tbl.Rows.Count];
    for (int ln = 0; ln < tbl.Rows.Count; ln++)
    {
        // Convert.ToString turns a DBNull cell into an empty string, and the file check below then
        // skips it.
        laNames[ln] = Convert.ToString(tbl.Rows[ln]["Filename"]);
    }
    return laNames;
}

static void Report(string tcJob, ldclasslibrary loLogin, string[] taFiles)
{
    Console.WriteLine();
    // The message is empty unless the job set one.
    Console.WriteLine("== " + tcJob + ": " + loLogin.gcErrormessage);
    foreach (string lcFile in taFiles)
    {
        // Null paths and files that were never written are skipped without notice.
        if (lcFile != null && File.Exists(lcFile))
        {
            Console.WriteLine("-- " + lcFile);
            Console.Write(File.ReadAllText(lcFile));
        }
    }
}
