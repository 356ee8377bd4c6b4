/*
 * Builds one pair of text files per security (ISIN) for a firm, from Oracle depository movement,
 * master and transaction tables. It first checks the connection, the process bitness, the
 * holding-file name and the firm filter. It then builds SQL filter fragments, runs a count query,
 * an empty schema query and one large holdings query, and fills the out tables. Rows sorted by
 * ISIN drive a loop that opens a fresh holding file and collateral file whenever the ISIN changes,
 * recording every path in tblFilename. Status goes back through loLdcommon.gcErrormessage, which
 * is set to "ok" on success. The finally block disposes and nulls the connection and adapter held
 * by loLdcommon.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.Common;

namespace boltonweb
{
    public partial class boltfreectcl : BLL.BllDisposable
    {
        /// <summary>
        /// The int switches are tested against 0 or 1. tnLoginFirm picks which firm number goes
        /// into several filters, tnUsecommonscripmaster picks the source of join G, and
        /// tnIgnoreprovider and tnDeducttodayqty relax filters. tnIpaddress and tnVarmargin add row
        /// conditions, and tnPledgeinvocation picks the quantity written to the holding file.
        /// </summary>
        public void Boltonweb_Stockfile(string tcFirmfilter, DateTime tdPoadate, string tcFilepath, int tnVarmargin, string tcVersioncontrol, 
        out DataTable tblFilename, out DataTable tblErrorlog, int tnDeducttodayqty, int tnIpaddress, 
        out DataTable tblStockdetails, int tnLoginFirm, int tnActiveclients, Ldcommon.ldclasslibrary loLdcommon, string tcFirstoperation, 
        int tnProductcontrol, out DataTable tblFinance, string tcIsinHoldfile, int tnEntireStockbenefit, int tnIgnoreprovider, 
        string tcIsincollfile, DateTime tdStarttransactiondate, DateTime tdEndtransactiondate, int tnPledgeinvocation, 
        int tnUsecommonscripmaster)
        {
            // Every out parameter must be assigned before any return, so all four start as empty
            // tables; later exits replace some of them with null, and callers have to test for
            // that.
            tblErrorlog = new DataTable();
            tblFilename = new DataTable();
            tblStockdetails = new DataTable();
            tblFinance = new DataTable();

            // This check and the bitness check run before the try block, so these two exits leave
            // gcConn undisposed, unlike every exit inside the try, where the finally block
            // disposes it.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Class : boltfreectcl Method : Boltonweb_Stockfile error : Connection error check in init_logininfo";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tblErrorlog = null;
                tblFilename = null;
                return;
            }

            // A 32-bit process on a 64-bit system is turned away here, before any query runs.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "This file(s) cannot be created because of registry settings in the system. Please contact with administrator.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tblErrorlog = null;
                    tblFilename = null;
                    return;
                }
            }

            DataTable lotemp = new DataTable();
            System.IO.StreamWriter lostreaminfo = null;
            System.IO.StreamWriter lostreamneg = null;
            string lcquery = String.Empty;

            try
            {
                // tcIsinHoldfile is the suffix of every holding file name, so an empty value would
                // give files named only by ISIN and an underscore; it is rejected instead.
                if (string.IsNullOrEmpty(tcIsinHoldfile))
                {
                    loLdcommon.gcErrormessage = "The holding file name is empty. Please contact administrator.";
                    tblErrorlog = null;
                    tblFilename = null;
                    tblStockdetails = null;
                    lotemp = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }

                // The pattern admits only comma-separated whole numbers with optional spaces: "
                // 12, 7 " passes, "12;7" or "12a" fails. The filter text is spliced straight into
                // the SQL below, so this check bounds what reaches the query. A null tcFirmfilter
                // throws on Trim and ends in the catch block.
                if (tcFirmfilter.Trim() != string.Empty && !Regex.IsMatch(tcFirmfilter, @"^\s*\d+\s*(,\s*\d+\s*)*$"))
                {
                    loLdcommon.gcErrormessage = "The firm filter is invalid. Please contact administrator.";
                    tblErrorlog = null;
                    tblFilename = null;
                    tblStockdetails = null;
                    lotemp = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }

                string lcDefaultvalue = "Y";
                string lcFirmfilter = string.Empty;
                string lcFirmfilter1 = string.Empty;
                string lcFirmfilter2 = string.Empty;
                string lcSQLFilter = string.Empty;
                string lcSQLFilter2 = string.Empty;
                string lcSQLFilter3 = string.Empty;
                string lcMargintable = string.Empty;
                string lcSdlfilter = string.Empty;
                string lcMovementfilter = string.Empty;
                string lcSQLFilter1 = string.Empty;
                string lcCountfilter = string.Empty;
                string lcUploadfilter = string.Empty;

                // Each fragment targets a different table alias used later and starts with AND, so
                // it can follow an existing WHERE condition such as "1 = 1".
                if (tcFirmfilter.Trim() != string.Empty)
                {
                    lcFirmfilter = lcFirmfilter + "AND (B.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    lcSQLFilter2 = lcSQLFilter2 + "AND (NSDLMASTER.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    lcFirmfilter1 = lcFirmfilter1 + "AND (TRXMASTER.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    lcFirmfilter2 = lcFirmfilter2 + "AND (SDLMASTER.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    lcSQLFilter = lcSQLFilter + "AND (NSDLMOVEMENT.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    lcSQLFilter3 = lcSQLFilter3 + "AND (SDLMOVEMENT.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                    // With tnLoginFirm 1, the NSDL master, movement, SDL movement and upload
                    // fragments narrow to the logged-in firm gcFirmnumber, while the other
                    // fragments still use the whole filter list.
                    if (tnLoginFirm == 1)
                    {
                        lcMargintable = lcMargintable + "SETT" + loLdcommon.gcFirmnumber + ".";
                        lcSQLFilter1 = lcSQLFilter1 + "AND NSDLMASTER.BANKCD = " + loLdcommon.gcFirmnumber + "";
                        lcMovementfilter = lcMovementfilter + "AND NSDLMOVEMENT.BANKCD = " + loLdcommon.gcFirmnumber + "";
                        lcSdlfilter = lcSdlfilter + "AND SDLMOVEMENT.BANKCD = " + loLdcommon.gcFirmnumber + "";
                        lcUploadfilter = lcUploadfilter + "AND C.BANKCD = " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        // Picks the schema prefix for VARMARGIN: a single-firm filter "7" gives
                        // "SETT7.", and a list "7,9" falls back to gcFirmnumber. With an empty
                        // filter no prefix is built, so VARMARGIN is read unqualified.
                        lcMargintable = lcMargintable + "SETT" + (tcFirmfilter.Contains(",") ? loLdcommon.gcFirmnumber : tcFirmfilter.Replace("'", "").Trim()) + ".";
                        lcSQLFilter1 = lcSQLFilter1 + "AND NSDLMASTER.BANKCD IN (" + tcFirmfilter.Replace("'", "") + ")";
                        lcMovementfilter = lcMovementfilter + "AND NSDLMOVEMENT.BANKCD IN (" + tcFirmfilter.Replace("'", "") + ")";
                        lcSdlfilter = lcSdlfilter + "AND SDLMOVEMENT.BANKCD IN (" + tcFirmfilter.Replace("'", "") + ")";
                        lcUploadfilter = lcUploadfilter + "AND C.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + ")";
                    }
                    lcCountfilter = lcCountfilter + "AND (C.BANKCD IN (" + tcFirmfilter.Replace("'", "''") + "))";
                }

                if (lcSQLFilter1 != string.Empty)
                {
                    lcSQLFilter1 += " AND COALESCE(NSDLMOVEMENT.BALQTY,0)<> 0";
                }
                else
                {
                    lcSQLFilter1 += "AND COALESCE(NSDLMOVEMENT.BALQTY,0)<> 0";
                }

                lcquery = string.Empty;
                string lcStockquery = string.Empty;
                lcquery += "SELECT COUNT(*) AS NUMROWS ";
                lcquery += " FROM COLLGRADINGUPLOAD C ";
                lcquery += " WHERE 1 = 1 ";
                lcquery = lcquery + " " + lcCountfilter;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcquery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(lotemp);

                // WHERE 1 = 0 returns no rows, but Fill still gives tblFilename its two columns,
                // Filename and MasterCreation, which the file loop fills by name.
                lcquery = "SELECT '' AS Filename, ";
                lcquery += " 0 AS MasterCreation ";
                lcquery += " FROM DUAL ";
                lcquery += " WHERE 1 = 0";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcquery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                // The extra joins are A (upload quantity summed per ISIN), C (type '200'
                // transaction quantity summed per ISIN for unfrozen rows, joined through A) and D
                // (distinct scripmaster ISINs). All are left outer joins, so no H row is dropped
                // by them.
                if (Convert.ToDouble(lotemp.Rows[0]["NUMROWS"]) != 0)
                {
                    lcStockquery += " LEFT OUTER JOIN (SELECT SUM(COLLGRADINGUPLOAD.LENDSELLECONTQTY) AS COLLQTY,ISIN FROM COLLGRADINGUPLOAD GROUP BY ISIN)";
                    lcStockquery += " A ON H.ISIN = A.ISIN LEFT OUTER JOIN";
                    lcStockquery += " (SELECT SUM(COALESCE(TRXMASTER.TRXQTY,0)) AS EXISELINGQTY,TRXMASTER.ISIN FROM TRXMASTER WHERE TRXMASTER.TRXTYPE='200'";
                    lcStockquery = lcStockquery + " AND TRXMASTER.FIRMFREEZE = 'N' " + lcFirmfilter1 + " GROUP BY TRXMASTER.ISIN) ";
                    lcStockquery += " C ON A.ISIN = C.ISIN";
                    lcStockquery += " LEFT OUTER JOIN (SELECT DISTINCT ISIN FROM SCRIPMASTER) D ON H.ISIN = D.ISIN";
                    lcStockquery += " ";
                }

                lcquery = string.Empty;
                // The output columns come only from H and V; the subqueries joined below are all
                // left outer joins on H's ISIN or CLIENT1.
                lcquery += "SELECT H.ISIN, H.CLIENT1, H.CLIENT2, COALESCE(V.EXPRICE,0) AS EXPRICE, COALESCE(V.CASHEXPRICE,0) AS CASHEXPRICE,";
                lcquery = lcquery + " H.TOTALHOLDQTY, H.ELIGIBLEQTY, H.NONECLGQTY FROM " + lcMargintable;
                lcquery += "VARMARGIN V RIGHT OUTER JOIN (SELECT SDLMOVEMENT.ISIN, SDLMASTER.CLIENT1, SDLMASTER.CLIENT2, SDLMOVEMENT.BALQTY AS BALQTY, SDLMOVEMENT.BALQTY AS TOTALHOLDQTY, SDLMOVEMENT.ELIGIBLEQTY, SDLMOVEMENT.NONECLGQTY, SDLMOVEMENT.BANKCD, SDLMASTER.PROVIDER, SDLMOVEMENT.DELETED FROM SDLMOVEMENT INNER JOIN SDLMASTER ON SDLMOVEMENT.ACTID = SDLMASTER.ACTID";
                lcquery = lcquery + " WHERE SDLMOVEMENT.DELETED <> 'Y' " + lcSdlfilter;
                lcquery += " UNION ALL SELECT NSDLMOVEMENT.ISIN, NSDLMASTER.CLIENT1, NSDLMASTER.CLIENT2, NSDLMOVEMENT.BALQTY1 AS BALQTY, NSDLMOVEMENT.BALQTY1 AS TOTALHOLDQTY, NSDLMOVEMENT.ELIGIBLEQTY, NSDLMOVEMENT.NONECLGQTY, NSDLMASTER.BANKCD, NSDLMASTER.PROVIDER, NSDLMOVEMENT.DELETED FROM NSDLMOVEMENT INNER JOIN NSDLMASTER ON NSDLMOVEMENT.ACTID = NSDLMASTER.ACTID";
                lcquery = lcquery + " WHERE NSDLMOVEMENT.DELETED <> 'Y' " + lcSQLFilter1 + " ";
                lcquery += " UNION ALL SELECT NSDLMOVEMENT.ISIN, NSDLMASTER.CLIENT1, NSDLMASTER.CLIENT2, NSDLMOVEMENT.BALQTY1 AS BALQTY, NSDLMOVEMENT.BALQTY1 AS TOTALHOLDQTY, NSDLMOVEMENT.ELIGIBLEQTY, NSDLMOVEMENT.NONECLGQTY, NSDLMOVEMENT.BANKCD, NSDLMASTER.PROVIDER, NSDLMOVEMENT.DELETED FROM NSDLMOVEMENT INNER JOIN NSDLMASTER ON NSDLMOVEMENT.ACTID = NSDLMASTER.ACTID";
                lcquery = lcquery + " WHERE NSDLMOVEMENT.TRXCODE IN (3005,3009,3010) " + lcMovementfilter + " ";
                lcquery += " ) H ON V.ISIN = H.ISIN ";
                // G comes either from the firm-filtered upload ISINs or, when
                // tnUsecommonscripmaster is nonzero, from scripmaster ISINs of firm gcFirmnumber
                // listed on or before tdPoadate.
                if (tnUsecommonscripmaster == 0)
                {
                    lcquery += " LEFT OUTER JOIN ";
                    lcquery += " (SELECT DISTINCT C.ISIN FROM COLLGRADINGUPLOAD C WHERE 1 = 1 ";
                    lcquery = lcquery + " " + lcUploadfilter;
                    lcquery += " ) G ON H.ISIN = G.ISIN ";
                }
                else
                {
                    lcquery += " LEFT OUTER JOIN ";
                    lcquery += " (SELECT D.ISIN FROM SCRIPMASTER D ";
                    lcquery = lcquery + " WHERE D.BANKCD = " + loLdcommon.gcFirmnumber + "";
                    // The date text uses the current culture's month abbreviation, which TO_DATE
                    // reads with the DD-MON-YYYY mask.
                    lcquery = lcquery + " AND D.LISTDATE <= TO_DATE('" + tdPoadate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    lcquery += " ) G ON H.ISIN = G.ISIN ";
                }
                // T sums type '200' transaction quantity per ISIN between tdStarttransactiondate
                // and tdEndtransactiondate, both days inclusive.
                lcquery += " LEFT OUTER JOIN (SELECT B.ISIN, SUM(COALESCE(B.TRXQTY,0)) AS TRXQTY FROM TRXMASTER B WHERE B.TRXTYPE = '200' ";
                lcquery = lcquery + " " + lcFirmfilter;
                lcquery = lcquery + " AND B.TRXDATE >= TO_DATE('" + tdStarttransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                lcquery = lcquery + " AND B.TRXDATE <= TO_DATE('" + tdEndtransactiondate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                // When tnIgnoreprovider is 0, this and the matching tests below keep only rows
                // with no provider.
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND B.PROVIDER IS NULL ";
                }
                // When tnDeducttodayqty is 0, rows flagged 'Y' in TODAYFLAG are left out; a null
                // flag counts as 'N' and stays in.
                if (tnDeducttodayqty == 0)
                {
                    lcquery = lcquery + " AND COALESCE(B.TODAYFLAG,'N') <> '" + lcDefaultvalue + "'";
                }
                lcquery += " GROUP BY B.ISIN) T ON H.ISIN = T.ISIN LEFT OUTER JOIN (SELECT SDLMASTER.CLIENT1, SUM(NSDLMOVEMENT.BALQTY1) AS PLEDGEQTY FROM NSDLMOVEMENT INNER JOIN SDLMASTER ON NSDLMOVEMENT.ACTID = SDLMASTER.ACTID";
                // P reads pledge quantity through SDLMASTER, so the NSDL fragment is rewritten:
                // "AND (NSDLMASTER.BANKCD IN (7))" becomes "AND (SDLMASTER.BANKCD IN (7))".
                lcquery = lcquery + " WHERE NSDLMOVEMENT.TRXCODE = 3090 " + lcSQLFilter2.Replace("NSDLMASTER", "SDLMASTER") + " ";
                lcquery += " GROUP BY SDLMASTER.CLIENT1) P ON H.CLIENT1 = P.CLIENT1 LEFT OUTER JOIN (SELECT NSDLMASTER.CLIENT1, SUM(NSDLMOVEMENT.BALQTY1) AS FREEQTY FROM NSDLMOVEMENT INNER JOIN NSDLMASTER ON NSDLMOVEMENT.ACTID = NSDLMASTER.ACTID";
                lcquery = lcquery + " WHERE NSDLMOVEMENT.TRXCODE = 3090 " + lcSQLFilter2 + " ";
                // S sums type '100' transaction quantity per ISIN for unfrozen rows.
                lcquery += " GROUP BY NSDLMASTER.CLIENT1) F ON H.CLIENT1 = F.CLIENT1 LEFT OUTER JOIN (SELECT B.ISIN, SUM(COALESCE(B.TRXQTY,0)) AS SELLQTY FROM TRXMASTER B WHERE B.TRXTYPE = '100' ";
                lcquery = lcquery + " " + lcFirmfilter + " ";
                lcquery += " AND B.FIRMFREEZE = 'N' ";
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND B.PROVIDER IS NULL ";
                }
                lcquery += " GROUP BY B.ISIN) S ON H.ISIN = S.ISIN ";
                lcquery += lcStockquery;
                lcquery += " LEFT OUTER JOIN (SELECT SDLMASTER.CLIENT1, SUM(SDLMOVEMENT.BALQTY) AS SDLQTY FROM SDLMOVEMENT INNER JOIN SDLMASTER ON SDLMOVEMENT.ACTID = SDLMASTER.ACTID WHERE SDLMOVEMENT.DELETED <> 'Y' ";
                lcquery = lcquery + " " + lcFirmfilter2;
                lcquery += " AND SDLMOVEMENT.TRXCODE = 3090 ";
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND SDLMASTER.PROVIDER IS NULL ";
                }
                // Q sums SDL code-3090 balances per ISIN up to and including tdPoadate.
                lcquery += " GROUP BY SDLMASTER.CLIENT1) K ON H.CLIENT1 = K.CLIENT1 LEFT OUTER JOIN (SELECT SDLMOVEMENT.ISIN, SUM(SDLMOVEMENT.BALQTY) AS POAQTY FROM SDLMOVEMENT WHERE SDLMOVEMENT.DELETED <> 'Y' ";
                lcquery = lcquery + " AND SDLMOVEMENT.TRXDATE <= TO_DATE('" + tdPoadate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')" + lcSQLFilter3;
                lcquery += " AND SDLMOVEMENT.TRXCODE = 3090 ";
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND SDLMOVEMENT.PROVIDER IS NULL ";
                }
                // R sums NSDL balances per ISIN for codes 3005, 3009 and 3010.
                lcquery += " GROUP BY SDLMOVEMENT.ISIN) Q ON H.ISIN = Q.ISIN LEFT OUTER JOIN (SELECT NSDLMOVEMENT.ISIN, SUM(NSDLMOVEMENT.BALQTY1) AS MOVEQTY FROM NSDLMOVEMENT WHERE NSDLMOVEMENT.DELETED <> 'Y' ";
                lcquery = lcquery + " " + lcSQLFilter;
                lcquery += " AND NSDLMOVEMENT.TRXCODE IN (3005,3009,3010) ";
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND NSDLMOVEMENT.PROVIDER IS NULL ";
                }
                lcquery += " GROUP BY NSDLMOVEMENT.ISIN) R ON H.ISIN = R.ISIN WHERE 1 = 1 ";
                if (tnIpaddress == 1)
                {
                    lcquery += " AND H.CLIENT2 IS NOT NULL ";
                }
                else
                {
                    lcquery += " AND 1 = 1 ";
                }
                // Only holdings with a positive balance reach the files; a null balance counts as
                // 0 and is dropped.
                lcquery += " AND COALESCE(H.BALQTY,0) > 0 ";
                if (tnVarmargin == 1)
                {
                    lcquery += " AND ";
                    lcquery += " COALESCE(V.EXPRICE,0) > 0 ";
                }
                else
                {
                    lcquery += " AND ";
                    lcquery += " 1 = 1 ";
                }
                // COALESCE lets rows with no BANKCD through: with gcFirmnumber 7 this reads
                // "COALESCE(H.BANKCD,7) = 7".
                lcquery = lcquery + " AND COALESCE(H.BANKCD," + loLdcommon.gcFirmnumber + ")" + " = " + loLdcommon.gcFirmnumber + "";
                lcquery += " AND H.ISIN IS NOT NULL ";
                if (tnIgnoreprovider == 0)
                {
                    lcquery += " AND H.PROVIDER IS NULL ";
                }
                lcquery += " AND COALESCE(H.DELETED,'N') <> 'Y' ";
                if (tnIpaddress == 1)
                {
                    lcquery += " AND H.CLIENT1 IS NOT NULL ";
                }
                // The file loop depends on this ordering: it starts new files only when the ISIN
                // changes, so rows must arrive grouped by ISIN.
                lcquery += " ORDER BY H.ISIN, H.CLIENT1 ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcquery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblStockdetails);

                // No qualifying holdings means no files; all out tables except tblErrorlog become
                // null.
                if (tblStockdetails.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "The file data is null. Please contact administrator.";
                    tblErrorlog = null;
                    tblFilename = null;
                    tblStockdetails = null;
                    lotemp = null;
                    tblFinance = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }

                #region BatchApp
                string lcPath = string.Empty;

                // A blank tcFilepath sends the files to the user's temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcPath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcPath = tcFilepath.Trim();
                }

                // If Createdirectory reports failure, the method returns without setting a message
                // of its own; the finally block still disposes the connection.
                if (!System.IO.Directory.Exists(lcPath))
                {
                    if (loLdcommon.Createdirectory(lcPath) == false)
                    {
                        return;
                    }
                }

                // The first row's ISIN seeds the change check. With path "D:\out", ISIN "X1" and
                // tcIsinHoldfile "hold.txt", the holding file is "D:\out\X1_hold.txt".
                string lcisin = Convert.ToString(tblStockdetails.Rows[0]["ISIN"]);
                string lcfilename = lcPath + System.IO.Path.DirectorySeparatorChar + (Convert.ToString(tblStockdetails.Rows[0]["ISIN"])).Trim() + "_" + tcIsinHoldfile;
                string lcfilename2 = lcPath + System.IO.Path.DirectorySeparatorChar + (Convert.ToString(tblStockdetails.Rows[0]["ISIN"])).Trim() + "_" + tcIsincollfile;
                DataRow filenamecom = null;
                // Both files of the first pair are recorded with MasterCreation 1.
                filenamecom = tblFilename.NewRow();
                filenamecom["Filename"] = lcfilename;
                filenamecom["MasterCreation"] = 1;
                tblFilename.Rows.Add(filenamecom);
                filenamecom = tblFilename.NewRow();
                filenamecom["Filename"] = lcfilename2;
                filenamecom["MasterCreation"] = 1;
                tblFilename.Rows.Add(filenamecom);
                // StreamWriter with a path creates the file or overwrites an existing one.
                lostreaminfo = new System.IO.StreamWriter(lcfilename);
                lostreamneg = new System.IO.StreamWriter(lcfilename2);
                // Only the collateral file gets a header line; the holding file has none.
                lostreamneg.WriteLine("Client1Client2SHORTNAMEClosingQtyBalanceQtyExpriceCollectedqtyPledgeableQtyexpricecashexpriceNonCash");

                int lnCount = 0;
                while (lnCount <= tblStockdetails.Rows.Count - 1)
                {
                    // When the ISIN changes, the previous pair is closed and a new pair opened; in
                    // these later pairs the holding file is recorded with MasterCreation 0 and the
                    // collateral file with 1.
                    if (lcisin != (Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"])))
                    {
                        if (lostreaminfo != null)
                        {
                            lostreaminfo.Close();
                        }
                        if (lostreamneg != null)
                        {
                            lostreamneg.Close();
                        }
                        lcisin = Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"]);
                        lcfilename = lcPath + System.IO.Path.DirectorySeparatorChar + (Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"])).Trim() + "_" + tcIsinHoldfile;
                        lcfilename2 = lcPath + System.IO.Path.DirectorySeparatorChar + (Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"])).Trim() + "_" + tcIsincollfile;
                        lostreaminfo = new System.IO.StreamWriter(lcfilename);
                        lostreamneg = new System.IO.StreamWriter(lcfilename2);
                        lostreamneg.WriteLine("Client1Client2SHORTNAMEClosingQtyBalanceQtyExpriceCollectedqtyPledgeableQtyexpricecashexpriceNonCash");
                        filenamecom = tblFilename.NewRow();
                        filenamecom["Filename"] = lcfilename;
                        filenamecom["MasterCreation"] = 0;
                        tblFilename.Rows.Add(filenamecom);
                        filenamecom = tblFilename.NewRow();
                        filenamecom["Filename"] = lcfilename2;
                        filenamecom["MasterCreation"] = 1;
                        tblFilename.Rows.Add(filenamecom);
                    }

                    if ((Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["TOTALHOLDQTY"])) != 0 && tnPledgeinvocation == 0)
                    || Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["ELIGIBLEQTY"])) != 0 && tnPledgeinvocation == 1)
                    {
                        // The holding line is comma-separated: ISIN, CLIENT1, CLIENT2, floored
                        // quantity, EXPRICE.
                        lostreaminfo.WriteLine(Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"]).Trim() + "," + Convert.ToString(tblStockdetails.Rows[lnCount]["CLIENT1"]).Trim() + "," + Convert.ToString(tblStockdetails.Rows[lnCount]["CLIENT2"]).Trim() + "," + (tnPledgeinvocation == 0 ? Convert.ToString(Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["TOTALHOLDQTY"]))) : Convert.ToString(Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["ELIGIBLEQTY"])))).Trim() + "," + Convert.ToString(tblStockdetails.Rows[lnCount]["EXPRICE"]).Trim() + "");
                    }

                    // A collateral line is written when either floored quantity is positive; a
                    // negative one is then written as 0. ELIGIBLEQTY 5.9 with NONECLGQTY -2 gives
                    // "5" and "0".
                    if (Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["ELIGIBLEQTY"])) > 0 || Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["NONECLGQTY"])) > 0)
                    {
                        // The collateral line is pipe-separated: ISIN, CLIENT1, eligible qty,
                        // non-eligible qty, EXPRICE, CASHEXPRICE.
                        lostreamneg.WriteLine(Convert.ToString(tblStockdetails.Rows[lnCount]["ISIN"]).Trim() + "|" + Convert.ToString(tblStockdetails.Rows[lnCount]["CLIENT1"]).Trim() + "|" + Convert.ToString(Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["ELIGIBLEQTY"])) < 0 ? 0.00 : Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["ELIGIBLEQTY"]))).Trim() + "|" + Convert.ToString(Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["NONECLGQTY"])) < 0 ? 0.00 : Math.Floor(Convert.ToDouble(tblStockdetails.Rows[lnCount]["NONECLGQTY"]))).Trim() + "|" + Convert.ToString(tblStockdetails.Rows[lnCount]["EXPRICE"]).Trim() + "|" + Convert.ToString(tblStockdetails.Rows[lnCount]["CASHEXPRICE"]).Trim() + "");
                    }

                    lnCount++;
                }

                // Closes the last pair, which the ISIN-change branch never reaches.
                if (lostreaminfo != null)
                {
                    lostreaminfo.Close();
                }
                if (lostreamneg != null)
                {
                    lostreamneg.Close();
                }
                #endregion

                // "ok" is the success signal the caller reads back from gcErrormessage.
                loLdcommon.gcErrormessage = "ok";

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lostreaminfo?.Dispose();
                lostreamneg?.Dispose();
                lostreaminfo = null;
                lostreamneg = null;
                lotemp?.Dispose();
                lotemp = null;
                lcquery = null;
                return;
            }
            catch (Exception ex)
            {
                int lnLine = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line"))
                {
                    if (Regex.Match(ex.StackTrace, ":line").Index > 0)
                    {
                        lnLine = Convert.ToInt32(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6), @"\d+").Value);
                    }
                }
                // Files written so far stay on disk and their rows stay in tblFilename; this path
                // does not null the out tables.
                if (lostreaminfo != null)
                {
                    lostreaminfo.Close();
                }
                if (lostreamneg != null)
                {
                    lostreamneg.Close();
                }
                lostreaminfo?.Dispose();
                lostreamneg?.Dispose();
                lostreaminfo = null;
                lostreamneg = null;
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line : " + lnLine.ToString();
                // The log receives lcquery, the last SQL text built before the failure.
                loLdcommon.WriteToErrorLog("boltfreectcl", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "", lcquery);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return;
            }
            finally
            {
                // Runs on every exit from the try block, including each early return. It disposes
                // and nulls the shared connection, so loLdcommon needs a new connection before its
                // next query.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
