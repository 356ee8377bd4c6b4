/*
 * Exports order data from Oracle into one pipe-delimited text file per user id and returns the
 * query rows that were written. It first checks that the shared connection is open and that a
 * 64-bit OS is not running this as a 32-bit process. It then resolves an output folder and builds
 * one of two SQL shapes: raw client and mapped codes, or per-field counts. Firm values are bound
 * as named parameters, and the result is walked in user-id order, with a new file opened each time
 * the user changes. Every path inside the try ends by disposing the adapter and connection held on
 * loLdcommon.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using System.Net.Mail;
using System.Reflection;
using Ldcommon;
using System.Net.Sockets;
using System.Text.RegularExpressions;


namespace boltonweb
{
	public partial class boltfreectcl : BLL.BllDisposable
	{
        /// <summary>
        /// Returns the filled result table on success, or null when there are no rows or a step
        /// fails; tblFilename receives the file list, or null on failure. Messages go to
        /// loLdcommon.gcErrormessage. tnCntDealermapping picks the query shape: 0 gives codes,
        /// nonzero gives counts.
        /// </summary>
        public DataTable dealermapping(int tnOptionselected, int tnEntireclients, string tcClientcode, int tnIgnoreInternetclients, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, string tcFilepath, string tcFilename, ldclasslibrary loLdcommon, out DataTable tblFilename, DateTime tdTodaydate, int tnExportactiveclients, int tnMapclientacrossdealers, string tcExportdatafor, string tcFirmfilter, int tnCntDealermapping, int tnIgnoreprovider)
        {
            // This check sits outside the try, so returning here skips the finally block and
            // leaves the connection object undisposed.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection not open";
                tblFilename = null;
                return null;
            }
            // The check fails only when the OS is 64-bit and the process is not. On a 32-bit OS it
            // passes. The connection is closed but not disposed, because this is also before the
            // try.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "App should be 64 bit or 'Any CPU' with preffered 64 bit";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tblFilename = null;
                    return null;
                }
            }
            StreamWriter loSw = null;
            DataTable loDt = new DataTable();
            tblFilename = new DataTable();
            string lcSpname = string.Empty, lcFilePath, lcUserid, lcFileName;
            DataRow ldrRow;
            try
            {

                #region "Pick configuration settings"
                // A blank or all-space path falls back to the system temp folder. A null
                // tcFilepath throws at Trim and is handled by the outer catch.
                if (tcFilepath.Trim()=="")
                {
                    lcFilePath = Path.GetTempPath();    
                }else {
                    lcFilePath = tcFilepath.Trim();
                }
                

                #endregion
                // If the folder cannot be created, the method returns null from inside the try, so
                // the finally block still disposes the adapter and connection.
                if (!Directory.Exists(lcFilePath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilePath);

                    }
                    catch (Exception ex)
                    {
                        loLdcommon.gcErrormessage = "Invalid filepath :  " + lcFilePath + " ";
                        loLdcommon.WriteToErrorLog("boltfreectcl.dealermapping", ex.StackTrace,
                            loLdcommon.gcErrormessage,
                            "", "", lcSpname);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tblFilename = null;
                        return null;
                    }
                }
                // Filling tblFilename gives it its Filename and RecordCount columns, plus one
                // "<user_id>.csv" row with count 0 per distinct user found. The full paths of the
                // files actually written are appended to it later.
                lcSpname = @"SELECT  distinct  user_id|| '.csv' as Filename ,0 as RecordCount ";
                lcSpname = lcSpname + " from  utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid  ";
                lcSpname = lcSpname + "  join webusers U on Ven.firmname=U.firm and  Ven.user_id=U.UserId  ORder by RecordCount desc";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSpname, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                string lcFirmcondition, lcFirmlist;
                // The firm source is tcFilterfilter with every "|" removed, or gcFirmnumber when
                // the filter is empty, split on commas. For example "|12|,|34|" becomes "12,34",
                // which splits into ["12","34"].
                string[] laFirms = (string.IsNullOrEmpty(tcFirmfilter) ? loLdcommon.gcFirmnumber : tcFirmfilter.Replace("|", "")).Split(',');
                if (tnCntDealermapping == 0)
                {
                    // This builds the placeholder list in index order, so ["12","34"] gives
                    // ":firm0,:firm1". The loop after the query binds firm0 and firm1 to the
                    // trimmed values.
                    lcFirmcondition = string.Join(",", laFirms.Select((lcFirm, lnFirm) => ":firm" + lnFirm));
                    // user_id is aliased as column "1", which the write loop reads to group rows
                    // by user. data is the client code, and data1 is the mapped code, falling back
                    // to the client code when the mapped code is null.
                    lcSpname = "select Ven.user_id \"1\", Uv.datafileds, Ven.clientcode data, NVL(Ven.mappedcode, Ven.clientcode) data1 from utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid join webusers U on Ven.firmname=U.firm and Ven.user_id=U.UserId where 1=1";
                    // The date range applies only when tnTimeselection is 1 and tcExportdatafor is
                    // exactly empty. The month abbreviation from "MMM" follows the current thread
                    // culture and must match the Oracle session's MON language.
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "")
                        {
                            lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                            lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        }
                    }
                    lcSpname = lcSpname + "";
                    // When tnIgnoreprovider is 0, only orders with no provider are kept. Any other
                    // value keeps all orders.
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + " and Ven.provider is null ";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        // A null internetclient is treated as 'N', so those orders survive this
                        // filter.
                        lcSpname = lcSpname + " and COALESCE(Ven.internetclient,'N') <> 'Y' ";
                    }
                    lcSpname = lcSpname + "";
                    // Both branches add the same condition: users whose validupto falls before
                    // tdTodaydate are excluded.
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + " and U.validupto >= TO_DATE('";
                        lcSpname = lcSpname + "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    }
                    else
                    {
                        lcSpname = lcSpname + " and U.validupto >= TO_DATE('";
                        lcSpname = lcSpname + "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    }
                    lcSpname = lcSpname + "";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + "";
                    }
                    else
                    {
                        lcSpname = lcSpname + "";
                    }
                    // When tnMapclientacrossdealers is 0, a client code is kept only if, within
                    // its firm, exactly one user_id has orders for it.
                    if (tnMapclientacrossdealers == 0)
                    {
                        lcSpname = lcSpname + " and (select count(distinct O.user_id) from utverify_orders O where O.clientcode = Ven.clientcode and O.firmname = Ven.firmname) = 1";
                    }
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmcondition + ")";
                    lcSpname = lcSpname + "";
                    if (tnMapclientacrossdealers == 0)
                    {
                        lcSpname = lcSpname + "";
                    }
                    if (tnEntireclients == 0)
                    {
                        // When tnEntireclients is 0, output is limited to the single user
                        // tcClientcode. Single quotes are doubled, so O'Neil becomes O''Neil
                        // inside the literal.
                        lcSpname = lcSpname + " and (Ven.user_id='" + tcClientcode.Trim().Replace("'", "''") + "') ";
                    }
                    // Grouping removes duplicate orders, leaving one row per user, field list,
                    // client code and mapped code. Ordering by user_id keeps each user's rows
                    // together, which the file-switching loop depends on.
                    lcSpname = lcSpname + " group by Ven.user_id ";
                    lcSpname = lcSpname + ", Uv.datafileds, Ven.clientcode, Ven.mappedcode order by Ven.user_id, Ven.clientcode";
                }
                else
                {
                    lcFirmlist = string.Join(",", laFirms.Select((lcFirm, lnFirm) => ":firm" + lnFirm));

                    // Count shape: the inner UNION ALL produces rows of (user, firm, client, date,
                    // label, value) from four arms. The outer query groups by user and label. data
                    // is the count of distinct non-null values, and data1 is the count of all
                    // non-null values.
                    lcSpname = "select Ven.user_id \"1\", Ven.datafileds, COUNT(DISTINCT Ven.data) data, COUNT(Ven.data) data1 from (select Ven.user_id, Ven.firmname, Ven.clientcode, Ven.orderdate, Uv.datafileds datafileds, Ven.clientcode data from utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid where 1=1";
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "")
                        {
                            lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                            lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        }
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + " and Ven.provider is null ";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        lcSpname = lcSpname + " and COALESCE(Ven.internetclient,'N') <> 'Y' ";
                    }
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmlist;

                    // Each arm reads the base table on its own, so it repeats the date, provider,
                    // internet-client and firm filters. This arm uses the mapped code, or the
                    // client code when the mapped code is null, as its value.
                    lcSpname = lcSpname + ") union all select Ven.user_id, Ven.firmname, Ven.clientcode, Ven.orderdate, 'MAPPEDCODE' datafileds, NVL(Ven.mappedcode, Ven.clientcode) data from utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid where 1=1";
                    if (tnTimeselection == 1 && tcExportdatafor == "")
                    {
                        lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + " and Ven.provider is null ";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        lcSpname = lcSpname + " and COALESCE(Ven.internetclient,'N') <> 'Y' ";
                    }
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmlist;

                    // This arm counts providers. When tnIgnoreprovider is 0, the arm keeps only
                    // null providers, so its counts come out 0 and a "PROVIDER|0" line is written.
                    lcSpname = lcSpname + ") union all select Ven.user_id, Ven.firmname, Ven.clientcode, Ven.orderdate, 'PROVIDER' datafileds, Ven.provider data from utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid where 1=1";
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "")
                        {
                            lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                            lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        }
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + " and Ven.provider is null ";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        lcSpname = lcSpname + " and COALESCE(Ven.internetclient,'N') <> 'Y' ";
                    }
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmlist;

                    // This arm counts the raw internetclient flag values under the label
                    // INTERNETCLIENT.
                    lcSpname = lcSpname + ") union all select Ven.user_id, Ven.firmname, Ven.clientcode, Ven.orderdate, 'INTERNETCLIENT' datafileds, Ven.internetclient data from utverify_orders Ven join utverify_configuration Uv on Uv.utverify_generatorid=Ven.utverify_generatorid where 1=1";
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "")
                        {
                            lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                            lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        }
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + " and Ven.provider is null ";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        lcSpname = lcSpname + " and COALESCE(Ven.internetclient,'N') <> 'Y' ";
                    }
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmlist;

                    // The outer query joins users through the firm and user id carried out of the
                    // inner select. It then reapplies the date range and applies the validupto and
                    // cross-dealer filters to the combined rows.
                    lcSpname = lcSpname + ")) Ven join webusers U on Ven.firmname=U.firm and Ven.user_id=U.UserId where 1=1";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + "";
                    }
                    else
                    {
                        lcSpname = lcSpname + "";
                    }
                    lcSpname = lcSpname + "";
                    if (tnTimeselection == 1)
                    {
                        if (tcExportdatafor == "")
                        {
                            lcSpname = lcSpname + " and Ven.orderdate >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                            lcSpname = lcSpname + " and Ven.orderdate <= TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                        }
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreprovider == 0)
                    {
                        lcSpname = lcSpname + "";
                    }
                    lcSpname = lcSpname + "";
                    if (tnIgnoreInternetclients == 1)
                    {
                        lcSpname = lcSpname + "";
                    }
                    lcSpname = lcSpname + "";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + " and U.validupto >= TO_DATE('";
                        lcSpname = lcSpname + "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    }
                    else
                    {
                        lcSpname = lcSpname + " and U.validupto >= TO_DATE('";
                        lcSpname = lcSpname + "" + tdTodaydate.ToString("dd-MMM-yyyy") + "','DD-MON-YYYY')";
                    }
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + "";
                    }
                    else
                    {
                        lcSpname = lcSpname + "";
                    }
                    if (tnMapclientacrossdealers == 0)
                    {
                        lcSpname = lcSpname + " and (select count(distinct O.user_id) from utverify_orders O where O.clientcode = Ven.clientcode and O.firmname = Ven.firmname) = 1";
                    }
                    // This firm list reuses the same :firmN names as the inner arms, which the
                    // by-name binding below allows.
                    lcSpname = lcSpname + " and Ven.firmname in (" + lcFirmlist + ")";
                    lcSpname = lcSpname + "";
                    if (tnMapclientacrossdealers == 0)
                    {
                        lcSpname = lcSpname + "";
                    }
                    if (tnEntireclients == 0)
                    {
                        lcSpname = lcSpname + " and (Ven.user_id='" + tcClientcode.Trim().Replace("'", "''") + "') ";
                    }
                    // Grouping by user and label, then ordering by user, gives one count row per
                    // label per user, with each user's rows kept together.
                    lcSpname = lcSpname + " group by Ven.user_id ";
                    lcSpname = lcSpname + ", Ven.datafileds order by Ven.user_id, Ven.datafileds";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcSpname = lcSpname + "";
                    }
                    else
                    {
                        lcSpname = lcSpname + "";
                    }
                    lcSpname = lcSpname + "";
                }

                OracleCommand loCommand = new OracleCommand(lcSpname, loLdcommon.gcConn);
                // The firm placeholders appear several times in the count query. Binding by name
                // lets one parameter fill every occurrence; positional binding would need one
                // parameter per occurrence.
                loCommand.BindByName = true;
                for (int lnFirm = 0; lnFirm < laFirms.Length; lnFirm++)
                    loCommand.Parameters.Add(new OracleParameter("firm" + lnFirm, laFirms[lnFirm].Trim()));
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDt);

                // No rows: the connection is closed, both outputs become null, and the finally
                // block still disposes the adapter and connection.
                if (loDt.Rows.Count == 0)
                {
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = "No Data exported";
                    tblFilename = null;
                    loDt.Dispose();
                    loDt = null;
                    return loDt;
                }

                lcUserid = Convert.ToString(loDt.Rows[0]["1"]);
                // The file path is folder, separator, user id, ".", then tcFilename. For example
                // "/tmp", "D01" and "txt" give "/tmp/D01.txt". Because StreamWriter is opened with
                // a path alone, an existing file is overwritten.
                lcFileName = lcFilePath + Path.DirectorySeparatorChar + Convert.ToString(loDt.Rows[0]["1"]) + "." + tcFilename;

                loSw = new StreamWriter(lcFileName);
                                
                    // RecordCount is left at 0 for written files; the loop never updates it.
                    ldrRow = tblFilename.NewRow();
                    ldrRow["Filename"] = lcFileName;
                    ldrRow["RecordCount"] = 0;
                    tblFilename.Rows.Add(ldrRow);

                
                // The loop relies on rows being sorted by user id. If the same user appeared again
                // after a different one, the file would be reopened and overwritten.
                for (int lnld = 0; lnld <= loDt.Rows.Count - 1; ++lnld)
                {
                    // When the user id changes, the previous writer is closed, a new file is
                    // opened for the new user, and its path is added to tblFilename.
                    if (lcUserid != Convert.ToString(loDt.Rows[lnld]["1"]))
                    {
                        if (loSw != null)
                        {
                            loSw.Close();

                        }
                        lcUserid = Convert.ToString(loDt.Rows[lnld]["1"]);
                        lcFileName = lcFilePath + Path.DirectorySeparatorChar + Convert.ToString(loDt.Rows[lnld]["1"]) + "." + tcFilename;
                        loSw = new StreamWriter(lcFileName);

                        ldrRow = tblFilename.NewRow();
                        ldrRow["Filename"] = lcFileName;
                        ldrRow["RecordCount"] = 0;
                        tblFilename.Rows.Add(ldrRow);

                    }

                    // A line "label|data" is written only when data is non-blank after trimming.
                    // Column lookup by "Data" still finds "data", because the DataTable column
                    // indexer falls back to a case-insensitive match.
                    if (!string.IsNullOrEmpty(Convert.ToString(loDt.Rows[lnld]["Data"]).Trim()))
                        loSw.WriteLine((loDt.Rows[lnld]["datafileds"]).ToString().Trim() + "|" + loDt.Rows[lnld]["data"].ToString().Trim());

                    // A second line is written when data1 differs from data. In the code shape,
                    // client C1 mapped to M1 under label F gives "F|C1" then "F|M1". In the count
                    // shape, values X, X, Y give "MAPPEDCODE|2" then "MAPPEDCODE|3".
                    if (Convert.ToString(loDt.Rows[lnld]["data"]).Trim() != Convert.ToString(loDt.Rows[lnld]["data1"]).Trim())
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loDt.Rows[lnld]["Data"])))
                            loSw.WriteLine((loDt.Rows[lnld]["datafileds"]).ToString().Trim() + "|" + loDt.Rows[lnld]["data1"].ToString().Trim());
                    }
                }

                if (loSw != null)
                {
                    loSw.Close();

                }

                // The reported number is the count of result rows, not the number of files or
                // lines written.
                loLdcommon.gcErrormessage = "Export successfull " + loDt.Rows.Count;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
                loSw?.Dispose();
                loSw = null;

	            return loDt;

            }
            catch (Exception ex)
            {
                int linenum = 0;
                if (Regex.IsMatch(ex.StackTrace.ToString(), "line "))
                {
                    if (Regex.Match(ex.StackTrace.ToString(), "line ").Index > 0)
                    {
                        Match loLineMatch = Regex.Match(ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "line ").Index), @"\d+");
                        if (loLineMatch.Success)
                            int.TryParse(loLineMatch.Value, out linenum);
                    }
                }
                loLdcommon.gcErrormessage = "Failed to create export records. " + ex.Message + System.Environment.NewLine +
                    "Method : " + MethodInfo.GetCurrentMethod().Name + " Line number :" + linenum;
                // The log entry carries the firm, the user, and the SQL text built so far, which
                // shows which query failed.
                loLdcommon.WriteToErrorLog("boltfreectcl.dealermapping", ex.StackTrace,
                loLdcommon.gcErrormessage,
                loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSpname);                

                if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
                // Closing the writer flushes and releases any partially written file for the user
                // being processed when the failure happened.
                if (loSw != null)
                {
                    loSw.Close();
                }
                loSw?.Dispose();
                loSw = null;
                // Both outputs are null on failure, so the caller cannot tell a failure from an
                // empty result except through gcErrormessage.
                tblFilename = null;
                loDt = null;
                return loDt;
            }
            finally
            {
                // This block runs after every return inside the try, and after the catch. It
                // disposes and clears the shared adapter and connection, leaving loLdcommon.gcConn
                // null, so the caller must supply a new open connection before calling again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }

	}
}
