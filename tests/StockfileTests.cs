/*
 * Runs the stock file export against a fresh database per test. Run calls Boltonweb_Stockfile with
 * a fixed today, hold.txt and coll.txt as file names, and a 30-day window. Each ISIN gets an
 * "<ISIN>_hold.txt" and an "<ISIN>_coll.txt" file in the output folder, listed in tblFilename. The
 * tests check file contents, the stock details table and gcErrormessage, changing one input per
 * case.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Xunit;

namespace boltonweb.tests
{
    public class StockfileTests
    {
        private static readonly DateTime gdToday = new DateTime(2026, 12, 11);
        /// <summary>
        /// The first line of every collateral file.
        /// </summary>
        private const string Header = "Client1Client2SHORTNAMEClosingQtyBalanceQtyExpriceCollectedqtyPledgeableQtyexpricecashexpriceNonCash";

        // two ISINs: two SDL holdings priced in VARMARGIN, one NSDL holding without a price
        private const string Holdings = @"
INSERT INTO VARMARGIN VALUES ('INE002A01018', 1250.5, 1100);
INSERT INTO SDLMASTER VALUES ('SDL001', 'C1001', '120001', 1, NULL);
INSERT INTO SDLMASTER VALUES ('SDL002', 'C1002', '120002', 1, NULL);
INSERT INTO NSDLMASTER VALUES ('IN300001', 'C1003', '120003', 1, NULL);
INSERT INTO SDLMOVEMENT VALUES ('SDL001', 'INE002A01018', 150, 100, 50, 3000, '2026-12-01', 1, NULL, 'N');
INSERT INTO SDLMOVEMENT VALUES ('SDL002', 'INE002A01018', 40, 0, 40, 3000, '2026-12-02', 1, NULL, 'N');
INSERT INTO NSDLMOVEMENT VALUES ('IN300001', 'INE009A01021', 200, 200, 180, 20, 3001, 1, NULL, 'N');";

        /// <summary>
        /// The login-firm flag defaults to 1; tests set it to 0 to check a list of several firms.
        /// </summary>
        private static ldclasslibrary Run(Database loDb, out DataTable tblFilename, out DataTable tblStockdetails, string tcFirmfilter = "",
            int tnVarmargin = 0, int tnPledgeinvocation = 0, string tcIsinHoldfile = "hold.txt", int tnLoginFirm = 1)
        {
            ldclasslibrary loLogin = loDb.Login();
            new boltfreectcl().Boltonweb_Stockfile(tcFirmfilter, gdToday, loDb.Output, tnVarmargin, "", out tblFilename, out _, 0, 0,
                out tblStockdetails, tnLoginFirm, 0, loLogin, "", 0, out _, tcIsinHoldfile, 0, 0, "coll.txt", gdToday.AddDays(-30), gdToday,
                tnPledgeinvocation, 0);
            return loLogin;
        }

        [Fact]
        public void Writes_each_isins_holding_and_collateral_file()
        {
            Database loDb = new Database(Holdings);
            ldclasslibrary loLogin = Run(loDb, out DataTable tblFilename, out DataTable tblStockdetails);

            Assert.Equal("ok", loLogin.gcErrormessage);
            Assert.Equal(3, tblStockdetails.Rows.Count);
            // A hold line is ISIN, client, account, the first quantity of the movement and the
            // VARMARGIN price (1250.5).
            Assert.Equal(new[] { "INE002A01018,C1001,120001,150,1250.5", "INE002A01018,C1002,120002,40,1250.5" }, loDb.Lines("INE002A01018_hold.txt"));
            // A collateral line takes the second and third quantities (100 and 50) and both
            // VARMARGIN prices.
            Assert.Equal(new[] { Header, "INE002A01018|C1001|100|50|1250.5|1100", "INE002A01018|C1002|0|40|1250.5|1100" }, loDb.Lines("INE002A01018_coll.txt"));
            // The NSDL holding has no VARMARGIN row, so its price is written as 0.
            Assert.Equal(new[] { "INE009A01021,C1003,120003,200,0" }, loDb.Lines("INE009A01021_hold.txt"));
            Assert.Equal(new[] { Header, "INE009A01021|C1003|180|20|0|0" }, loDb.Lines("INE009A01021_coll.txt"));
            string[] laFiles = { "INE002A01018_hold.txt", "INE002A01018_coll.txt", "INE009A01021_hold.txt", "INE009A01021_coll.txt" };
            int[] laMastercreation = { 1, 1, 0, 1 };
            Assert.Equal(4, tblFilename.Rows.Count);
            for (int ln = 0; ln < 4; ln++)
            {
                Assert.Equal(Path.Combine(loDb.Output, laFiles[ln]), tblFilename.Rows[ln]["Filename"]);
                Assert.Equal(laMastercreation[ln], Convert.ToInt32(tblFilename.Rows[ln]["MasterCreation"]));
            }
        }

        [Fact]
        public void Firm_filter_reads_the_firms_margin_schema_and_its_holdings_only()
        {
            Database loDb = new Database(Holdings + @"
INSERT INTO SDLMASTER VALUES ('SDL009', 'C2001', '220001', 2, NULL);
INSERT INTO SDLMOVEMENT VALUES ('SDL009', 'INE002A01018', 500, 500, 0, 3000, '2026-12-01', 2, NULL, 'N');");
            // A SETT1 database file beside the main one gives firm 1 its own VARMARGIN price, 990.
            // The filtered export reads that price instead of 1250.5.
            loDb.Schema("SETT1", "INSERT INTO VARMARGIN VALUES ('INE002A01018', 990, 900);");
            ldclasslibrary loLogin = Run(loDb, out _, out _, tcFirmfilter: "1");

            Assert.Equal("ok", loLogin.gcErrormessage);
            Assert.Equal(new[] { "INE002A01018,C1001,120001,150,990", "INE002A01018,C1002,120002,40,990" }, loDb.Lines("INE002A01018_hold.txt"));

            // several firms, without the login firm's flag
            loLogin = Run(loDb, out _, out _, tcFirmfilter: "1, 2", tnLoginFirm: 0);
            Assert.Equal("ok", loLogin.gcErrormessage);
            // The firm-2 holding SDL009 is still absent, and prices come from SETT1.
            Assert.Equal(new[] { "INE002A01018,C1001,120001,150,990", "INE002A01018,C1002,120002,40,990" }, loDb.Lines("INE002A01018_hold.txt"));
        }

        [Fact]
        public void Several_upload_and_scrip_rows_of_an_isin_write_each_holding_once()
        {
            // Two upload rows and two scrip rows for the same ISIN would multiply joined rows, yet
            // each holding appears once.
            Database loDb = new Database(Holdings + @"
INSERT INTO COLLGRADINGUPLOAD VALUES ('INE002A01018', 1, 10);
INSERT INTO COLLGRADINGUPLOAD VALUES ('INE002A01018', 1, 20);
INSERT INTO SCRIPMASTER VALUES ('INE002A01018', 1, '2001-01-01');
INSERT INTO SCRIPMASTER VALUES ('INE002A01018', 2, '2001-01-01');");
            ldclasslibrary loLogin = Run(loDb, out _, out DataTable tblStockdetails);
            Assert.Equal("ok", loLogin.gcErrormessage);
            Assert.Equal(3, tblStockdetails.Rows.Count);
            Assert.Equal(new[] { "INE002A01018,C1001,120001,150,1250.5", "INE002A01018,C1002,120002,40,1250.5" }, loDb.Lines("INE002A01018_hold.txt"));
        }

        [Fact]
        public void Pledge_invocation_writes_the_eligible_quantity_and_varmargin_leaves_out_unpriced_holdings()
        {
            Database loDb = new Database(Holdings);
            // With pledge invocation on, the hold file takes the eligible quantity: 100 for C1001
            // and 180 for C1003. C1002, with 0, is left out.
            ldclasslibrary loLogin = Run(loDb, out DataTable tblFilename, out _, tnPledgeinvocation: 1);
            Assert.Equal("ok", loLogin.gcErrormessage);
            Assert.Equal(new[] { "INE002A01018,C1001,120001,100,1250.5" }, loDb.Lines("INE002A01018_hold.txt"));
            Assert.Equal(new[] { "INE009A01021,C1003,120003,180,0" }, loDb.Lines("INE009A01021_hold.txt"));

            loDb = new Database(Holdings);
            // With VARMARGIN on, the unpriced INE009A01021 holding is dropped, leaving two details
            // rows and two files.
            loLogin = Run(loDb, out tblFilename, out DataTable tblStockdetails, tnVarmargin: 1);
            Assert.Equal("ok", loLogin.gcErrormessage);
            Assert.Equal(2, tblStockdetails.Rows.Count);
            Assert.Equal(2, tblFilename.Rows.Count);
            Assert.False(File.Exists(Path.Combine(loDb.Output, "INE009A01021_hold.txt")));
        }

        [Theory]
        [InlineData("", "1", "The holding file name is empty. Please contact administrator.")]
        [InlineData("hold.txt", "1) OR (1=1", "The firm filter is invalid. Please contact administrator.")]
        [InlineData("hold.txt", "", "The file data is null. Please contact administrator.")]
        public void Refuses_without_files(string tcIsinHoldfile, string tcFirmfilter, string tcMessage)
        {
            // The empty-filter case uses a database with no holdings. The other two cases fail on
            // their inputs while data is present.
            Database loDb = new Database(tcFirmfilter == "" ? "" : Holdings);
            ldclasslibrary loLogin = Run(loDb, out DataTable tblFilename, out DataTable tblStockdetails, tcFirmfilter: tcFirmfilter, tcIsinHoldfile: tcIsinHoldfile);

            Assert.Equal(tcMessage, loLogin.gcErrormessage);
            Assert.Null(tblFilename);
            Assert.Null(tblStockdetails);
            // Each refusal happens before the output folder is created and closes the connection.
            Assert.False(Directory.Exists(loDb.Output));
            Assert.Null(loLogin.gcConn);
        }

        [Fact]
        public void A_database_error_is_reported_not_thrown()
        {
            Database loDb = new Database(Holdings + "DROP TABLE VARMARGIN;");
            ldclasslibrary loLogin = Run(loDb, out _, out DataTable tblStockdetails);
            // Unlike the client export, this message uses the "Error :", "Method :" and "Line :"
            // labels. The details table comes back empty, not null.
            Assert.Equal("Error : SQLite Error 1: 'no such table: VARMARGIN'." + Environment.NewLine + "Method : Boltonweb_Stockfile Line : "
                + Database.Line("boltonweb/boltfreectcl.Boltonweb_Stockfile.cs", "moDataadapter.Fill(tblStockdetails)"), loLogin.gcErrormessage);
            Assert.Empty(tblStockdetails.Rows);
            Assert.Null(loLogin.gcConn);
        }
    }
}
