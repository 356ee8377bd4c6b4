/*
 * Runs the dealer mapping export against a fresh database per test. Run logs in as firm 1 and
 * calls dealermapping with the period 2026-12-02 to 2026-12-05 and a fixed today. It then checks
 * the message, the returned tables and each dealer's "<dealer>.map.txt" file. Each optional
 * argument of Run switches one filter or mode away from the default.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Xunit;

namespace boltonweb.tests
{
    public class DealermappingTests
    {
        /// <summary>
        /// This is passed as the current date: DLR03's expiry of 2026-12-10 falls before it, so
        /// DLR03 counts as expired.
        /// </summary>
        private static readonly DateTime gdToday = new DateTime(2026, 12, 11);

        // two dealers of firm 1 (DLR01 with a repeated order and a client whose mapped code differs, DLR02 with an
        // internet client) and one dealer of firm 2
        private const string Orders = @"
INSERT INTO utverify_configuration VALUES (1, 'CLIENTCODE');
INSERT INTO webusers VALUES (1, 'DLR01', '2099-12-31');
INSERT INTO webusers VALUES (1, 'DLR02', '2099-12-31');
INSERT INTO webusers VALUES (2, 'DLR09', '2099-12-31');
INSERT INTO utverify_orders VALUES ('DLR01', 1, 1, 'C1001', 'C1001', '2026-12-01', NULL, 'N');
INSERT INTO utverify_orders VALUES ('DLR01', 1, 1, 'C1002', 'BO1002', '2026-12-02', NULL, 'N');
INSERT INTO utverify_orders VALUES ('DLR01', 1, 1, 'C1002', 'BO1002', '2026-12-06', NULL, 'N');
INSERT INTO utverify_orders VALUES ('DLR02', 1, 1, 'C1003', 'C1003', '2026-12-03', NULL, 'Y');
INSERT INTO utverify_orders VALUES ('DLR09', 2, 1, 'C2001', 'C2001', '2026-12-03', NULL, 'N');";

        /// <summary>
        /// By default it exports all clients of all dealers, maps clients across dealers, writes
        /// codes rather than counts, and uses no firm filter.
        /// </summary>
        private static ldclasslibrary Run(Database loDb, out DataTable tblRows, out DataTable tblFilename, int tnEntireclients = 1, string tcClientcode = "",
            int tnIgnoreInternetclients = 0, int tnTimeselection = 0, int tnMapclientacrossdealers = 1, int tnCntDealermapping = 0, string tcFirmfilter = "")
        {
            ldclasslibrary loLogin = loDb.Login();
            tblRows = new boltfreectcl().dealermapping(0, tnEntireclients, tcClientcode, tnIgnoreInternetclients, tnTimeselection, new DateTime(2026, 12, 2),
                new DateTime(2026, 12, 5), loDb.Output, "map.txt", loLogin, out tblFilename, gdToday, 0, tnMapclientacrossdealers, "", tcFirmfilter, tnCntDealermapping, 0);
            return loLogin;
        }

        [Fact]
        public void Writes_one_mapping_file_per_dealer_of_the_firm()
        {
            Database loDb = new Database(Orders);
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out DataTable tblFilename);

            // DLR01's repeated C1002 order is written once, and its differing mapped code BO1002
            // gets a line of its own. DLR09 is in firm 2 and gets no file.
            Assert.Equal("Export successfull 3", loLogin.gcErrormessage);
            Assert.Equal(3, tblRows.Rows.Count);
            Assert.Equal(new[] { "CLIENTCODE|C1001", "CLIENTCODE|C1002", "CLIENTCODE|BO1002" }, loDb.Lines("DLR01.map.txt"));
            Assert.Equal(new[] { "CLIENTCODE|C1003" }, loDb.Lines("DLR02.map.txt"));
            Assert.False(File.Exists(Path.Combine(loDb.Output, "DLR09.map.txt")));
            // The dealers' files are the last two rows of tblFilename, so the check indexes from
            // the end.
            int ln = tblFilename.Rows.Count;
            Assert.Equal(Path.Combine(loDb.Output, "DLR01.map.txt"), tblFilename.Rows[ln - 2]["Filename"]);
            Assert.Equal(Path.Combine(loDb.Output, "DLR02.map.txt"), tblFilename.Rows[ln - 1]["Filename"]);
            Assert.Equal(0, Convert.ToInt32(tblFilename.Rows[ln - 1]["RecordCount"]));
        }

        [Fact]
        public void One_dealers_code_exports_that_dealer_only()
        {
            Database loDb = new Database(Orders);
            // With entire clients off, the code names the one dealer to export.
            ldclasslibrary loLogin = Run(loDb, out _, out _, tnEntireclients: 0, tcClientcode: "DLR02");
            Assert.Equal("Export successfull 1", loLogin.gcErrormessage);
            Assert.Equal(new[] { "CLIENTCODE|C1003" }, loDb.Lines("DLR02.map.txt"));
            Assert.False(File.Exists(Path.Combine(loDb.Output, "DLR01.map.txt")));
        }

        [Fact]
        public void Count_mapping_writes_each_fields_distinct_and_total_count_per_dealer()
        {
            Database loDb = new Database(Orders);
            ldclasslibrary loLogin = Run(loDb, out _, out _, tnCntDealermapping: 1);
            Assert.Equal("Export successfull 8", loLogin.gcErrormessage);
            // Each field gives its distinct count and then its total. DLR01 has three orders with
            // two distinct client codes (2, then 3) and one internet value over three orders (1,
            // 3). When both counts are equal, as with PROVIDER 0 or DLR02's single order, only one
            // line is written.
            Assert.Equal(new[] { "CLIENTCODE|2", "CLIENTCODE|3", "INTERNETCLIENT|1", "INTERNETCLIENT|3", "MAPPEDCODE|2", "MAPPEDCODE|3", "PROVIDER|0" },
                loDb.Lines("DLR01.map.txt"));
            Assert.Equal(new[] { "CLIENTCODE|1", "INTERNETCLIENT|1", "MAPPEDCODE|1", "PROVIDER|0" }, loDb.Lines("DLR02.map.txt"));

            loDb = new Database(Orders);
            // Inside the period, DLR01 keeps only the 2026-12-02 order, so every count is 1.
            loLogin = Run(loDb, out _, out _, tnCntDealermapping: 1, tnTimeselection: 1);
            Assert.Equal("Export successfull 8", loLogin.gcErrormessage);
            Assert.Equal(new[] { "CLIENTCODE|1", "INTERNETCLIENT|1", "MAPPEDCODE|1", "PROVIDER|0" }, loDb.Lines("DLR01.map.txt"));
        }

        [Fact]
        public void Filters_leave_out_internet_clients_orders_outside_the_dates_clients_of_two_dealers_expired_dealers_and_providers_orders()
        {
            Database loDb = new Database(Orders);
            // DLR02's only order is an internet one ('Y'), so ignoring them leaves two rows and no
            // DLR02 file.
            Run(loDb, out DataTable tblRows, out _, tnIgnoreInternetclients: 1);
            Assert.Equal(2, tblRows.Rows.Count);
            Assert.False(File.Exists(Path.Combine(loDb.Output, "DLR02.map.txt")));

            loDb = new Database(Orders);
            // The 2026-12-01 and 2026-12-06 orders fall outside the period, so only C1002 remains.
            Run(loDb, out tblRows, out _, tnTimeselection: 1);
            Assert.Equal(new[] { "CLIENTCODE|C1002", "CLIENTCODE|BO1002" }, loDb.Lines("DLR01.map.txt"));

            loDb = new Database(Orders + @"
INSERT INTO utverify_orders VALUES ('DLR02', 1, 1, 'C1001', 'C1001', '2026-12-04', NULL, 'N');
INSERT INTO webusers VALUES (1, 'DLR03', '2026-12-10');
INSERT INTO utverify_orders VALUES ('DLR03', 1, 1, 'C1004', 'C1004', '2026-12-04', NULL, 'N');");
            // With cross-dealer mapping off, C1001, now ordered by both DLR01 and DLR02, is left
            // out of both files.
            Run(loDb, out tblRows, out _, tnMapclientacrossdealers: 0);
            Assert.Equal(new[] { "CLIENTCODE|C1002", "CLIENTCODE|BO1002" }, loDb.Lines("DLR01.map.txt"));
            Assert.Equal(new[] { "CLIENTCODE|C1003" }, loDb.Lines("DLR02.map.txt"));
            Assert.False(File.Exists(Path.Combine(loDb.Output, "DLR03.map.txt")));

            // orders given by a provider are left out; a firm filter of two firms takes both firms' dealers
            loDb = new Database(Orders + "INSERT INTO utverify_orders VALUES ('DLR02', 1, 1, 'C1005', 'C1005', '2026-12-04', 'XYZ', 'N');");
            Run(loDb, out tblRows, out _, tcFirmfilter: "1, 2");
            Assert.Equal(new[] { "CLIENTCODE|C1003" }, loDb.Lines("DLR02.map.txt"));
            Assert.Equal(new[] { "CLIENTCODE|C2001" }, loDb.Lines("DLR09.map.txt"));
        }

        [Fact]
        public void No_matching_rows_exports_nothing()
        {
            Database loDb = new Database(Orders);
            // No dealer matches, so both out tables stay null.
            ldclasslibrary loLogin = Run(loDb, out DataTable tblRows, out DataTable tblFilename, tnEntireclients: 0, tcClientcode: "NOBODY");
            Assert.Equal("No Data exported", loLogin.gcErrormessage);
            Assert.Null(tblRows);
            Assert.Null(tblFilename);
        }
    }
}
