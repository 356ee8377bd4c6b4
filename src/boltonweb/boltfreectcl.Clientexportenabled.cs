/*
 * Exports active client device records from the CLIENTACCESSOR table into two asterisk-delimited
 * text files and returns the queried rows as a DataTable. The single method first checks that the
 * connection on the Ldcommon object is open and that a 64-bit OS is running a 64-bit process. It
 * then resolves or creates the output folder and builds one long SQL statement from fourteen
 * near-identical UNION ALL branches plus a placeholder row. The adapter stored on the same
 * Ldcommon object fills the table, which is written line by line to a product file and a
 * trade-status file whose paths come back through out parameters. Status and error text go back
 * through gcErrormessage. Once the try block is entered, the adapter and connection are disposed
 * and set to null on every exit, so each call needs a freshly opened connection.
 */
namespace boltonweb
{
    using System;
    using System.Data;
    using System.IO;


    public partial class boltfreectcl : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled DataTable on success, or null on failure with both out paths null.
        /// tnTimeselection 1 adds a date range, tnOnlymodified is turned into a constant
        /// comparison, tnUserdefined1 nonzero fills the tablet column, and tcVersionnumber selects
        /// the product line layout. C# requires every out parameter to be assigned on every return
        /// path, which is why each early exit sets both to null.
        /// </summary>
        public DataTable Clientexportenabled(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient,
                                             string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter,
                                             out string tcProductfile, String tcVersionnumber, int tnTimeselection,
                                             DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified,
                                             int tnUserdefined1, int tnIgnoreprovider, out string tcTrdstatfile)
        {
            // This check runs before the try block, so this return leaves the connection untouched
            // and the finally block that disposes it does not run.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage =
                    "Oracle Connection is Not Open. Please Contact Customer Support for Assistance";
                tcProductfile = null;
                tcTrdstatfile = null;
                return null;
            }
            // Only a 32-bit process on a 64-bit OS is rejected, and a 32-bit process on a 32-bit
            // OS passes. This exit closes the connection, but because it sits outside the try it
            // neither disposes the connection nor clears gcConn.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Theector test tool executable must be compiled for x64. " +
                                                "The .NET compiler has placed this executable in an x86 home. " +
                                                "The executable must be compiled as x64.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    tcProductfile = null;
                    tcTrdstatfile = null;
                    return null;
                }
            }
            // The writers are declared outside the try so the catch block can close whichever of
            // them were already opened when a failure happened.
            StreamWriter loWriter = null;
            StreamWriter loWriterTrd = null;
            // Keeps the SQL text reachable from both catch blocks so WriteToErrorLog receives the
            // statement being built or run; before the query is assembled it is still empty.
            string lcSqlCmd = String.Empty;

            try
            {
                string lcFilePath;
                // A null tcFilepath throws at Trim inside the try and ends in the general catch,
                // which returns null. A blank or whitespace-only path falls back to the user's
                // temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFilePath = Path.GetTempPath();
                }
                else
                {
                    lcFilePath = tcFilepath.Trim();
                }

                if (!Directory.Exists(lcFilePath))
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders, so only a
                        // failure such as an invalid path or a lack of permission reaches the
                        // catch below.
                        Directory.CreateDirectory(lcFilePath);
                    }
                    catch (Exception ex)
                    {
                        // Returning from inside the try still runs the finally block, so on this
                        // path too the adapter and connection are disposed and gcConn is set to
                        // null.
                        loLdcommon.gcErrormessage = "Directory: " + lcFilePath + "; does not exist.";
                        loLdcommon.WriteToErrorLog("boltfreectcl.Clientexportenabled", ex.StackTrace,
                                                   loLdcommon.gcErrormessage, "", "", lcSqlCmd);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcProductfile = null;
                        tcTrdstatfile = null;
                        return null;
                    }
                }
                string lcDatefilter = string.Empty;

                if (tnTimeselection == 1)
                {
                    lcDatefilter = lcDatefilter + "TRUNC(lastchangedby)>=TO_DATE('";
                    lcDatefilter = lcDatefilter + tdStartdate.ToString("MM/dd/yyyy") + "','MM/DD/YYYY')";
                    lcDatefilter = lcDatefilter + " AND TRUNC(lastchangedby)<=TO_DATE('";
                    lcDatefilter = lcDatefilter + tdEnddate.ToString("MM/dd/yyyy") + "','MM/DD/YYYY')";
                }
                string lcfilename = string.Empty;
                // The name joins the folder, the trimmed user id and a stamp made of month, day,
                // two-digit year, 12-hour hour and seconds. For user " ab " in folder C:\exp it
                // has the form C:\exp\Dealer_ab_<stamp>prd.txt, and a later run that produces the
                // same stamp reuses the same name.
                lcfilename = lcFilePath + Path.DirectorySeparatorChar + "Dealer_" + loLdcommon.gcUserid.Trim() + "_" +
                             DateTime.Now.ToString("MMddyyhhss") + "prd.txt";

                string lcfilenamestat = string.Empty;
                // Built the same way with the suffix trdstats.txt, so both files land in the same
                // folder with matching prefixes.
                lcfilenamestat = lcFilePath + Path.DirectorySeparatorChar + "Dealer_" + loLdcommon.gcUserid.Trim() + "_" +
                                 DateTime.Now.ToString("MMddyyhhss") + "trdstats.txt";

                lcSqlCmd = string.Empty;
                // Each of the fourteen branches returns the same eight aliases (custtype, phoneno,
                // tabletno, Manuf, Model, Firmware, ModelNumber, lastupdate) from a different
                // group of CLIENTACCESSOR columns, tagged with a literal custtype. UNION ALL needs
                // the same number of columns with compatible types in every branch, so a column
                // added to one branch must be added to all of them.
                lcSqlCmd = lcSqlCmd + "SELECT DISTINCT '0'               custtype,";
                lcSqlCmd = lcSqlCmd + " cephone             phoneno,";
                // In Oracle an empty string is NULL, so NVL(x,'') still yields NULL;
                // Convert.ToString turns the resulting DBNull into an empty string when the files
                // are written. The TMJULIAN scalar subquery must return at most one row or the
                // statement fails, and zero rows gives NULL. TO_CHAR with '999999' reserves a sign
                // position, so 42 becomes five spaces followed by 42, which Trim removes later.
                lcSqlCmd = lcSqlCmd + @" cmphone             tabletno,
         NVL(cemanufacturer,'')    Manuf, 
         NVL(cemodel,'')           Model, 
         NVL(ceFirmware,'')        Firmware,
         NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate
                 From CLIENTACCESSOR 
WHERE TABLETACTIVE=0 and PHONEACTIVE=0 AND substr(cactiveflag,2,1)=0 and DUE>current_date ";

                // With no filter text, the branch compares FIRM to the bound :firm parameter.
                // Otherwise the caller's filter is inserted verbatim inside parentheses with every
                // double quote replaced by a single quote, so FIRM="12" reaches Oracle as
                // FIRM='12'.
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" + tcFirmfilter.Replace(@"""", "'") + ")";
                }
                // Adds an inclusive range on phonemodified. Both dates are written as MM/dd/yyyy
                // text and parsed back by TO_DATE with the matching mask, so any time of day in
                // tdStartdate and tdEnddate is dropped.
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                // Appends a constant comparison. A tnOnlymodified of 0 gives AND 0=0, which keeps
                // the branch, while 1 gives AND 1=0, which removes every row of this branch; any
                // other nonzero value also yields a false comparison.
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

                // Branch '1' repeats the pattern with the ca and c column group. The firm, date
                // and tnOnlymodified clauses must be appended after each branch's own WHERE so
                // that they restrict that branch only.
                lcSqlCmd = lcSqlCmd + @"
union all Select distinct '1'               custtype,
          caphone             phoneno,
          cphone             tabletno,
         NVL(camanufacturer,'')    Manuf, 
         NVL(camodel,'')           Model, 
         NVL(caFirmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0 and substr(cactiveflag,2,1)=0 and DUE>current_date";
                // Uses the same firm rule as the first branch. Every :firm occurrence refers to
                // the single parameter bound after the statement is complete.
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            // Branches '2' through '13' differ only in their column prefix (cb, dd, de, e1 to e9)
            // and their custtype literal, and each is followed by the same three appended clause
            // groups.
            lcSqlCmd = lcSqlCmd + @"
union all Select distinct  '2'               custtype,
          cbphone             phoneno,
          cblanetno             tabletno,
         NVL(cbmanufacturer,'')    Manuf, 
         NVL(cbmodel,'')           Model, 
         NVL(cbFirmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '3'               custtype,
          ddphone             phoneno,
          ddlanetno             tabletno,
         NVL(ddmanufacturer,'')    Manuf, 
         NVL(ddmodel,'')           Model, 
         NVL(ddFirmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '4'               custtype,
          dephone             phoneno,
          delanetno             tabletno,
         NVL(demanufacturer,'')    Manuf, 
         NVL(demodel,'')           Model, 
         NVL(deFirmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '5'               custtype,
          e1phone             phoneno,
          e1lanetno             tabletno,
         NVL(e1manufacturer,'')    Manuf, 
         NVL(e1model,'')           Model, 
         NVL(e1Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '6'               custtype,
          e2phone             phoneno,
          e2lanetno             tabletno,
         NVL(e2manufacturer,'')    Manuf, 
         NVL(e2model,'')           Model, 
         NVL(e2Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '7'               custtype,
          e3phone             phoneno,
          e3lanetno             tabletno,
         NVL(e3manufacturer,'')    Manuf, 
         NVL(e3model,'')           Model, 
         NVL(e3Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '8'               custtype,
          e4phone             phoneno,
          e4lanetno             tabletno,
          NVL(e4manufacturer,'')    Manuf, 
         NVL(e4model,'')           Model, 
         NVL(e4Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '9'               custtype,
          e5phone             phoneno,
          e5lanetno             tabletno,
          NVL(e5manufacturer,'')    Manuf, 
         NVL(e5model,'')           Model, 
         NVL(e5Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";

                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            // From here on the custtype literals have two characters. The union column is
            // character data, so anything that compares or sorts custtype gets text order, for
            // example '10' before '2'.
            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '10'               custtype,
          e6phone             phoneno,
          e6lanetno             tabletno,
          NVL(e6manufacturer,'')    Manuf, 
         NVL(e6model,'')           Model, 
         NVL(e6Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '11'               custtype,
          e7phone             phoneno,
          e7lanetno             tabletno,          
          NVL(e7manufacturer,'')    Manuf, 
         NVL(e7model,'')           Model, 
         NVL(e7Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '12'               custtype,
          e8phone             phoneno,
          e8lanetno             tabletno,
          NVL(e8manufacturer,'')    Manuf, 
         NVL(e8model,'')           Model, 
         NVL(e8Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            lcSqlCmd = lcSqlCmd + @"
union all Select distinct '13'               custtype,
          e9phone             phoneno,
          e9lanetno             tabletno,
        NVL(e9manufacturer,'')    Manuf, 
         NVL(e9model,'')           Model, 
         NVL(e9Firmware,'')        Firmware,
          NVL((SELECT TO_CHAR(TOTAL,'999999') FROM TMJULIAN),'')     ModelNumber,
         LASTCHANGEDBY lastupdate From CLIENTACCESSOR
         WHERE PHONEACTIVE=0 AND TABLETACTIVE=0  and substr(cactiveflag,2,1)=0 and DUE>current_date";
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlCmd = lcSqlCmd + @" AND FIRM = :firm";
                }
                else
                {
                    lcSqlCmd = lcSqlCmd + @" AND (" +
                               tcFirmfilter.Replace(@"""", "'") + @")";
                }
                if (tnTimeselection == 1)
                {
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified >=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdStartdate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                    lcSqlCmd = lcSqlCmd + @" AND phonemodified <=TO_DATE('";
                    lcSqlCmd = lcSqlCmd + tdEnddate.ToString("MM/dd/yyyy") + @"','MM/DD/YYYY')";
                }
                lcSqlCmd = lcSqlCmd + @" AND " + tnOnlymodified.ToString() + "=0";

            // The placeholder branch uses rownum=1 to produce a single row of dashes, with
            // ModelNumber '0' and a fixed early lastupdate, whenever CLIENTACCESSOR holds any row.
            // That row then goes through the write loop like any other.
            lcSqlCmd = lcSqlCmd + @" union all select distinct '-' custtype,'-' phoneno,'-' tabletno,'-' Manuf,'-' Model,
'-' Firmware,'0' ModelNumber,to_Date('1/1/2000','mm/dd/yyyy') lastupdate from clientaccessor where rownum=1 ";
            // The appended condition follows the placeholder's rownum filter, so it limits only
            // the placeholder branch; when tnOnlymodified is 1, the data branches are already
            // emptied by their 1=0 comparison.
            if (tnOnlymodified == 1)
            {
                lcSqlCmd = lcSqlCmd + " and current_date like '%a%'";
            }
            // An ORDER BY after the last branch applies to the whole UNION ALL result, so rows
            // from all branches are interleaved by lastupdate, with the placeholder's early date
            // among them.
            lcSqlCmd = lcSqlCmd + @" order by lastupdate";
            Oracle.ManagedDataAccess.Client.OracleCommand loCommand =
                new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlCmd, loLdcommon.gcConn);
            // The statement contains :firm up to fourteen times. Binding by name lets the one
            // parameter below satisfy every occurrence, whereas the provider's default positional
            // binding expects one parameter per placeholder.
            loCommand.BindByName = true;
            // The parameter is added only when the filter is empty, matching the branches that
            // emitted :firm. With a filter, the statement has no placeholder and no parameter is
            // passed.
            if (string.IsNullOrEmpty(tcFirmfilter))
                loCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("firm",
                                                                                          loLdcommon.gcFirmnumber));
            // The adapter lives on the shared Ldcommon object and is disposed and cleared in the
            // finally block. The filled DataTable keeps its rows after that.
            loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);

            DataTable lodataTable = new DataTable();
            // Fill runs on the already open connection and leaves it open, so the explicit Close
            // further down is still needed.
            loLdcommon.moDataadapter.Fill(lodataTable);
            // Each StreamWriter creates or overwrites its file as UTF-8 text. The files are
            // created only after Fill succeeds, so a query error leaves no new files.
            loWriter = new StreamWriter(lcfilename);
            loWriterTrd = new StreamWriter(lcfilenamestat);
            int x = 0;
            // Visits every row, including the placeholder row. A table with no rows writes
            // nothing, but both files still exist, empty.
            while (x <= lodataTable.Rows.Count - 1)
            {
                // Only "0" and "1", after trimming, write a product line. Any other value skips
                // the product file but still writes the trade-status line below, and a null
                // version throws into the catch.
                switch (tcVersionnumber.Trim())
                {
                    case "0":
                        // DataTable falls back to a case-insensitive column lookup, so "Phoneno"
                        // finds the PHONENO column that Oracle returns. With phone 5551234, values
                        // M1, X1, 2.0, 42 and tnUserdefined1 0, the line is
                        // 5551234**5551234*M1*X1*2.0*42*.
                        loWriter.WriteLine(Convert.ToString(lodataTable.Rows[x]["Phoneno"]).Trim() + "*" +
                                            (tnUserdefined1 != 0
                                                 ? Convert.ToString(lodataTable.Rows[x]["tabletno"]).Trim()
                                                 : "") + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Phoneno"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Manuf"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Model"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Firmware"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["ModelNumber"]).Trim() + "*");
                        break;
                    // Builds exactly the same string as case "0", so a layout change must be made
                    // in both cases to keep the two versions in step.
                    case "1":
                        loWriter.WriteLine(Convert.ToString(lodataTable.Rows[x]["Phoneno"]).Trim() + "*" +
                                           (tnUserdefined1 != 0
                                                ? Convert.ToString(lodataTable.Rows[x]["tabletno"]).Trim()
                                                : "") + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Phoneno"]).Trim() +
                                           "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Manuf"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Model"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["Firmware"]).Trim() + "*" +
                                           Convert.ToString(lodataTable.Rows[x]["ModelNumber"]).Trim() +
                                           "*");
                        break;
                }
                // Writes one trade-status line per row regardless of version: the trimmed phone,
                // an asterisk, a six-character literal padded on the right with 'N' to twelve
                // characters, and a closing asterisk.
                loWriterTrd.WriteLine(Convert.ToString(lodataTable.Rows[x]["Phoneno"]).Trim() + "*" +
                            "IgpNBO".PadRight(12,'N') + "*");

                x++;
            }
            // Close flushes the buffered text, so lines already written may not be on disk before
            // this point.
            if (loWriter != null)
                loWriter.Close();
            if (loWriterTrd != null)
                loWriterTrd.Close();
            // The out paths receive real values only on this success path; every other exit sets
            // them to null.
            tcProductfile = lcfilename;
            tcTrdstatfile = lcfilenamestat;
            // The count includes the placeholder row when it is present, so a run with no data
            // rows can still report 1.
            loLdcommon.gcErrormessage = "Row Count is: " + lodataTable.Rows.Count.ToString();
            if (loLdcommon.gcConn.State == ConnectionState.Open)
                loLdcommon.gcConn.Close();
            if (loWriter!=null)
                loWriter.Dispose();
            loWriter = null;
            if (loWriterTrd != null)
                loWriterTrd.Dispose();
            loWriterTrd = null;
            
            lcSqlCmd = null;
            // The finally block still disposes the adapter and connection and sets gcConn to null
            // before the table reaches the caller.
            return lodataTable;
        }
        catch (Exception loerr)
        {
            // The line number is read from the stack trace text, which contains ":line N" only
            // when debugging symbols are present; otherwise it stays 0.
            int lnLinenumber = 0;
            if (System.Text.RegularExpressions.Regex.IsMatch(loerr.StackTrace, "line"))
            {
                if (System.Text.RegularExpressions.Regex.Match(loerr.StackTrace, "line").Index > 0)
                {
                    lnLinenumber =
                        Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(
                            loerr.StackTrace.Substring(loerr.StackTrace.IndexOf(":line", 0) + 6), @"\d+").Value);
                }
            }
            // Replaces any earlier status text. GetCurrentMethod resolves to this method, so the
            // text reads Method: Clientexportenabled.
            loLdcommon.gcErrormessage = @"Message: " + loerr.Message + Environment.NewLine + @"Method: " +
                                        System.Reflection.MethodBase.GetCurrentMethod().Name + @";Line Number: " +
                                        lnLinenumber;
            // Unlike the log call in the directory failure, this one also passes the firm number
            // and user id along with the SQL text.
            loLdcommon.WriteToErrorLog("boltfreectcl.Clientexportenabled", loerr.StackTrace, loLdcommon.gcErrormessage,
                                       loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlCmd);
            // Files written so far are closed but not deleted, so a failure during the loop can
            // leave partial files at the computed paths while both out paths come back null.
            if (loLdcommon.gcConn.State == ConnectionState.Open)
                loLdcommon.gcConn.Close();
            if (loWriter != null)
                loWriter.Close();
            if (loWriterTrd != null)
                loWriterTrd.Close();
            if (loWriter != null)
                loWriter.Dispose();
            loWriter = null;
            if (loWriterTrd != null)
                loWriterTrd.Dispose();
            loWriterTrd = null;
            tcProductfile = null;
            tcTrdstatfile = null;
            return null;
        }
        finally
        {
            // Runs on every exit from the try block, including its returns. The null-conditional
            // covers paths that end before the adapter exists, such as the directory failure.
            loLdcommon.moDataadapter?.Dispose();
            loLdcommon.moDataadapter = null;
            // After this, gcConn is null, so the same Ldcommon object needs a new, opened
            // connection assigned before the next query.
            loLdcommon.gcConn.Dispose();
            loLdcommon.gcConn = null;
        }
    }
    }


}
