/*
 * Runs the client export end to end: each test builds CLIENTACCESSOR and TMJULIAN rows through
 * Database, logs in as firm 1, and calls Clientexportenabled through Run. It then checks the
 * returned table, gcErrormessage, and the product and trade-stats files in the output folder. Each
 * optional argument of Run changes one export setting, so every case differs from the default
 * export by a single input. Every test has its own Database, so nothing carries over between
 * tests.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Xunit;

namespace boltonweb.tests
{
    public class ClientexportTests
    {
        /// <summary>
        /// This is the shared head of each CLIENTACCESSOR insert: firm, the two activity flags, the
        /// active flag, the due date, the modified date and who changed it. Each insert appends the
        /// device columns it fills, so the two default clients fill different slots.
        /// </summary>
        private const string Columns = "INSERT INTO CLIENTACCESSOR (FIRM, TABLETACTIVE, PHONEACTIVE, CACTIVEFLAG, DUE, PHONEMODIFIED, LASTCHANGEDBY, ";

        // two active clients of firm 1 with devices in two slots each
        private const string Clients = "INSERT INTO TMJULIAN VALUES (26345);\n"
            + Columns + "CEPHONE, CMPHONE, CEMANUFACTURER, CEMODEL, CEFIRMWARE, CAPHONE, CPHONE, CAMANUFACTURER, CAMODEL, CAFIRMWARE) VALUES "
            + "(1, 0, 0, 'A0', '2099-12-31', '2026-12-01', '2026-12-01', '9820000001', '9820000101', 'Acme', 'P10', '1.2', '9820000002', '9820000102', 'Acme', 'T20', '2.0');\n"
            + Columns + "CEPHONE, CMPHONE, CEMANUFACTURER, CEMODEL, CEFIRMWARE, E9PHONE, E9LANETNO, E9MANUFACTURER, E9MODEL, E9FIRMWARE) VALUES "
            + "(1, 0, 0, 'A0', '2099-12-31', '2026-12-05', '2026-12-05', '9830000001', '9830000101', 'Zenit', 'Z5', '5.1', '9830000009', '9830000109', 'Zenit', 'ZT', '5.0');\n";

        /// <summary>
        /// Exports the period 2026-12-04 to 2026-12-11, and tcFilepath falls back to the output
        /// folder. The login is returned so tests can read gcErrormessage and gcConn afterwards.
        /// </summary>
        private static ldclasslibrary Run(Database loDb, out DataTable tblRows, out string tcProductfile, out string tcTrdstatfile,
            string tcFirmfilter = "", string tcVersionnumber = "0", int tnTimeselection = 0, int tnOnlymodified = 0, int tnUserdefined1 = 1, string tcFilepath = null)
        {
            ldclasslibrary loLogin = loDb.Login();
            tblRows = new boltfreectcl().Clientexportenabled(tcFilepath ?? loDb.Output, loLogin, 1, "", 1, tcFirmfilter, out tcProductfile, tcVersionnumber,
                tnTimeselection, new DateTime(2026, 12, 4), new DateTime(2026, 12, 11), tnOnlymodified, tnUserdefined1, 0, out tcTrdstatfile);
            return loLogin;
        }

        [Fact]
        public void Writes_the_product_and_trade_stats_files_of_the_active_clients_devices()
        {
            Database loDb = new Database(Clients);
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out string lcProductfile, out string lcTrdstatfile);

            // a row for each of the 14 slots of each client, then the closing row
            Assert.Equal("Row Count is: 29", loLogin.gcErrormessage);
            Assert.Equal(29, tblRows.Rows.Count);
            Assert.Equal(loDb.Output, Path.GetDirectoryName(lcProductfile));
            Assert.EndsWith("prd.txt", lcProductfile);
            Assert.EndsWith("trdstats.txt", lcTrdstatfile);
            string[] laProduct = File.ReadAllLines(lcProductfile);
            string[] laTrdstat = File.ReadAllLines(lcTrdstatfile);
            Assert.Equal(29, laProduct.Length);
            Assert.Equal(29, laTrdstat.Length);
            // Only the first line of each file is checked by position; device lines are checked by
            // presence, so these tests do not fix their order.
            Assert.Equal("-*-*-*-*-*-*0*", laProduct[0]);
            // With version 0 and the user-defined flag at 1, a device line is: phone, second
            // number, phone again, maker, model, firmware and the TMJULIAN value, each followed by
            // '*'.
            Assert.Contains("9820000001*9820000101*9820000001*Acme*P10*1.2*26345*", laProduct);
            Assert.Contains("9820000002*9820000102*9820000002*Acme*T20*2.0*26345*", laProduct);
            Assert.Contains("9830000001*9830000101*9830000001*Zenit*Z5*5.1*26345*", laProduct);
            Assert.Contains("9830000009*9830000109*9830000009*Zenit*ZT*5.0*26345*", laProduct);
            // A slot without a device still writes a line, with empty fields and the TMJULIAN
            // value.
            Assert.Contains("******26345*", laProduct);
            Assert.Equal("-*IgpNBONNNNNN*", laTrdstat[0]);
            Assert.Contains("9830000009*IgpNBONNNNNN*", laTrdstat);
        }

        [Fact]
        public void Firm_filter_text_replaces_the_login_firm()
        {
            // Adds one active firm-2 client with a single device; the default export keeps 29 rows
            // and leaves its phone out.
            Database loDb = new Database(Clients + Columns + "CEPHONE) VALUES (2, 0, 0, 'A0', '2099-12-31', '2026-12-01', '2026-12-01', '9850000001');");
            Run(loDb, out DataTable tblRows, out _, out string lcTrdstatfile);
            Assert.Equal(29, tblRows.Rows.Count);
            Assert.DoesNotContain("9850000001*IgpNBONNNNNN*", File.ReadAllLines(lcTrdstatfile));

            // With the filter text, firm 2 is exported instead of the login firm: 14 slot rows for
            // its one client plus the closing row make 15.
            Run(loDb, out tblRows, out _, out lcTrdstatfile, tcFirmfilter: "FIRM = \"2\"");
            Assert.Equal(15, tblRows.Rows.Count);
            Assert.Contains("9850000001*IgpNBONNNNNN*", File.ReadAllLines(lcTrdstatfile));
        }

        [Fact]
        public void Time_selection_keeps_the_devices_modified_inside_the_dates()
        {
            Database loDb = new Database(Clients);
            // Only the second client was modified inside the period (on 2026-12-05); the first,
            // modified on 2026-12-01, drops out, giving 14 + 1 = 15 rows.
            Run(loDb, out DataTable tblRows, out _, out string lcTrdstatfile, tnTimeselection: 1);
            string[] laTrdstat = File.ReadAllLines(lcTrdstatfile);
            Assert.Equal(15, tblRows.Rows.Count);
            Assert.Contains("9830000001*IgpNBONNNNNN*", laTrdstat);
            Assert.DoesNotContain("9820000001*IgpNBONNNNNN*", laTrdstat);
        }

        [Fact]
        public void Version_and_user_defined_flag_choose_the_product_line()
        {
            Database loDb = new Database(Clients);
            Run(loDb, out _, out string lcProductfile, out _, tcVersionnumber: "1", tnUserdefined1: 0);
            // With version 1 and the flag at 0, the second field of the product line is empty.
            Assert.Contains("9820000001**9820000001*Acme*P10*1.2*26345*", File.ReadAllLines(lcProductfile));

            Run(loDb, out DataTable tblRows, out lcProductfile, out string lcTrdstatfile, tcVersionnumber: "2");
            // Version 2 writes no product lines, yet the trade-stats file keeps one line per
            // returned row.
            Assert.Empty(File.ReadAllLines(lcProductfile));
            Assert.Equal(tblRows.Rows.Count, File.ReadAllLines(lcTrdstatfile).Length);
        }

        [Fact]
        public void Only_modified_gives_an_export_with_no_rows()
        {
            Database loDb = new Database(Clients);
            // Nothing is exported, but both files are still created empty, since ReadAllLines
            // would throw on a missing file.
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out string lcProductfile, out string lcTrdstatfile, tnOnlymodified: 1);
            Assert.Equal("Row Count is: 0", loLogin.gcErrormessage);
            Assert.Empty(File.ReadAllLines(lcProductfile));
            Assert.Empty(File.ReadAllLines(lcTrdstatfile));
        }

        [Fact]
        public void Inactive_clients_are_left_out()
        {
            // Each added client breaks one condition that the default two meet: phone flag 1,
            // tablet flag 1, active flag 'A1', or a due date already past.
            Database loDb = new Database(Clients
                + Columns + "CEPHONE) VALUES (1, 0, 1, 'A0', '2099-12-31', '2026-12-01', '2026-12-01', '9860000001');\n"
                + Columns + "CEPHONE) VALUES (1, 1, 0, 'A0', '2099-12-31', '2026-12-01', '2026-12-01', '9860000002');\n"
                + Columns + "CEPHONE) VALUES (1, 0, 0, 'A1', '2099-12-31', '2026-12-01', '2026-12-01', '9860000003');\n"
                + Columns + "CEPHONE) VALUES (1, 0, 0, 'A0', '2020-01-01', '2026-12-01', '2026-12-01', '9860000004');\n");
            Run(loDb, out DataTable tblRows, out _, out string lcTrdstatfile);
            Assert.Equal(29, tblRows.Rows.Count);
            Assert.DoesNotContain(File.ReadAllLines(lcTrdstatfile), lcLine => lcLine.StartsWith("9860"));
        }

        [Fact]
        public void An_output_folder_that_cannot_be_made_gives_no_files()
        {
            Database loDb = new Database(Clients);
            string lcFile = Path.Combine(loDb.gcFolder, "afile");
            File.WriteAllText(lcFile, "");
            // The path lies under an ordinary file, so the folder cannot be made and every out
            // value stays null.
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out string lcProductfile, out string lcTrdstatfile, tcFilepath: Path.Combine(lcFile, "out"));
            Assert.Equal("Directory: " + Path.Combine(lcFile, "out") + "; does not exist.", loLogin.gcErrormessage);
            Assert.Null(tblRows);
            Assert.Null(lcProductfile);
            Assert.Null(lcTrdstatfile);
        }

        [Fact]
        public void A_database_error_is_reported_and_logged_not_thrown()
        {
            Database loDb = new Database("DROP TABLE TMJULIAN;");
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out string lcProductfile, out _);
            // The expected text holds SQLite's message, the method name, and where the Fill call
            // sits in the source. Database.Line looks that position up, so the expectation follows
            // edits to that file.
            Assert.Equal("Message: SQLite Error 1: 'no such table: TMJULIAN'." + Environment.NewLine + "Method: Clientexportenabled;Line Number: "
                + Database.Line("boltonweb/boltfreectcl.Clientexportenabled.cs", "moDataadapter.Fill(lodataTable)"), loLogin.gcErrormessage);
            // The same message is also written to boltonweb_error.log in the temp folder.
            Assert.Contains(loLogin.gcErrormessage, File.ReadAllText(Path.Combine(Path.GetTempPath(), "boltonweb_error.log")));
            Assert.Null(tblRows);
            Assert.Null(lcProductfile);
            Assert.Null(loLogin.gcConn);
        }
    }
}
