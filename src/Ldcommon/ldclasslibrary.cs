/*
 * Holds one session's state for the jobs: the open connection, the firm, the user id and the
 * latest error message, plus two helpers. Createdirectory reports failure through gcErrormessage
 * rather than throwing, so callers check its bool and then read the message. WriteToErrorLog
 * appends a timestamped block to one shared log file in the temp folder.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// Login information handed to each job: the open connection, the firm, the user and the error message.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcUserid = string.Empty;

        /// <summary>
        /// Directory.CreateDirectory also succeeds when the folder already exists, so true means
        /// the folder is present, not that it was newly made.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception ex)
            {
                // On failure this replaces any earlier message instead of adding to it.
                gcErrormessage = "Directory: " + tcPath + "; could not be created. " + ex.Message;
                return false;
            }
        }

        public void WriteToErrorLog(string tcMethod, string tcStacktrace, string tcMessage, string tcFirm, string tcUserid, string tcQuery)
        {
            // Each entry has a header line with local time, method, firm and user, followed by the
            // message, the stack trace and the query, each on its own line.
            string lcLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcMethod + " | firm " + tcFirm + " | user " + tcUserid + Environment.NewLine
                + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + "Query : " + tcQuery + Environment.NewLine;
            // AppendAllText creates the file on first use, and every instance appends to this same
            // file.
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "boltonweb_error.log"), lcLine);
        }
    }
}
