/*
 * Reads payroll-hold rows marked UNHOLD whose MAIL_SENT is still 'N' or null, joined to employee
 * names, and handles them one division at a time. For each division it looks up an official email
 * address through the division's CFO, builds an HTML table of that division's employees and
 * remarks, and sends it through the mail web service via sendEmail. When the service confirms,
 * each listed row is flagged MAIL_SENT='Y' so a later run skips it. A single operation object
 * carries every query, lookup, update and transaction, and its connection is closed once at the
 * end.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Net;

using Oracle.DataAccess.Client;

namespace UnholdEmployee
{
    class Program
    {
        /// <summary>
        /// Created once when the class is first used, and shared by every sendEmail call in the
        /// run.
        /// </summary>
        private static emailService.Mail_WebServices mailWS = new emailService.Mail_WebServices();

        static void Main(string[] args)
        {
            // All database work, including Trans_Begin, Trans_Commit and Trans_Rollback, goes
            // through this one instance, so those calls act on whatever state it holds between
            // them.
            operation obj = new operation();

            try
            {
                // NVL treats a null MAIL_SENT as 'N', so never-flagged rows are picked up too.
                // Ordering by division and then EMP_CODE means each mailed table lists employees
                // in code order, because the Where filters below keep row order.
                DataSet ds = obj.DTSET("SELECT PHA.EMP_CODE, EMP.FULL_NAME, PHA.COMPANY_CODE, PHA.DIVISION_CODE, PHA.REGION_CODE, PHA.AC_CENTER_CODE, PHA.CONTROLLING_CODE, PHA.BRANCH_CODE, PHA.STATUS, PHA.UNHOLD_REMARKS, PHA.PAYROLL_PERIOD_ID " +
                                " FROM HTM_PAYROLL_HOLD_MAST PHA, HTM_EMPLOYEE EMP" +
                                " WHERE PHA.EMP_CODE=EMP.EMP_CODE AND PHA.STATUS='UNHOLD' AND NVL(MAIL_SENT,'N')='N'" +
                                " ORDER BY PHA.DIVISION_CODE, PHA.EMP_CODE");

                // Distinct yields each division code once, in the order it first appears. An empty
                // result runs no iterations, so nothing is mailed or updated.
                foreach (var division in ds.Tables[0].AsEnumerable().Select(x => x.Field<string>("DIVISION_CODE")).Distinct())
                {
                    // Each division value comes from these same rows, so this count is at least 1
                    // for every division the loop visits.
                    int iCount = ds.Tables[0].AsEnumerable().Where(x => x.Field<string>("DIVISION_CODE") == division).Count();
                    if (iCount > 0)
                    {
                        // Finds the official email of the employee set as DIVISIONAL_CFO for this
                        // division. The lookup is limited to branch codes that are in the fixed
                        // list, appear in HTM_BRANCH_TLOG with BRANCH_ACTIVITY '9', and equal the
                        // supervisor row's REGION_CODE. The division code is bound as a parameter.
                        DataTable dtCFO = obj.DTSETParamExec("SELECT COMM_VALUE " +
                                                            "FROM HTM_BRANCH_SUPERVISOR A, HTT_COMMUNICATION B " +
                                                            "WHERE BRANCH_CODE IN (SELECT BRANCH_CODE FROM HTM_BRANCH_TLOG WHERE BRANCH_ACTIVITY='9') " +
                                                                "AND REGION_CODE=BRANCH_CODE AND BRANCH_CODE IN ('TCRP', 'CRPO', 'PCRP', 'LHO', 'CCRP', 'NCRP', 'GCRP', 'TCIF', 'ICRP', 'MDR', 'TIOL', 'TCII', 'TCIM', 'TCIG', 'TCIN', 'TCID', 'TCIS', 'DCRP')" +
                                                                "AND COMMUNICATION_TYPE='EMAIL - OFFICIAL' AND A.DIVISIONAL_CFO=B.EMP_CODE AND A.DIVISION_CODE=:DIVISION_CODE",
                                                           new OracleParameter(":DIVISION_CODE", division)).Tables[0];
                        // Only the first returned row is used. The query has no ORDER BY, so when
                        // several rows match, which address is chosen is not fixed. No match gives
                        // an empty string.
                        string CFO = dtCFO.Rows.Count > 0 ? dtCFO.Rows[0][0].ToString() : "";

                        // A blank or whitespace-only address skips the division completely. No
                        // mail is sent, its rows stay at 'N', and they are tried again next run.
                        if (CFO.Trim() != "")
                        {
                            // The hdr1, hdr2, dtl1, dtl2 and tableClass classes are the ones
                            // styled in the head that sendEmail adds.
                            string strTbl = "<table class='tableClass'><tr><td class='hdr1'>Name</td><td class='hdr2'>Remarks</td></tr>";

                            // Example: EMP_CODE 1001, FULL_NAME "A B" and UNHOLD_REMARKS "ok" give
                            // a row with the cells "1001-A B" and "ok".
                            foreach (DataRow dr in ds.Tables[0].AsEnumerable().Where(x => x.Field<string>("DIVISION_CODE") == division))
                            {
                                // Values are HTML-encoded, so markup in a name or remark shows as
                                // text and leaves the mail layout as it is.
                                strTbl += "<tr><td class='dtl1'>" + WebUtility.HtmlEncode(dr["EMP_CODE"].ToString()) + "-" + WebUtility.HtmlEncode(dr["FULL_NAME"].ToString()) + "</td><td class='dtl2'>" + WebUtility.HtmlEncode(dr["UNHOLD_REMARKS"].ToString()) + "</td></tr>";
                            }
                            strTbl += "</table>";

                            string emailSubject = "Unhold salary of employees";
                            // The body is a set of bare table rows. It only makes valid markup
                            // once sendEmail places it inside its outer table. The employee table
                            // sits in the second row.
                            string emailBody = "<tr>\r\n                                    <td>\r\n                                        Dear Sir,\r\n                                        <br/><br/>\r\n                                    </td>\r\n                                </tr>\r\n                                <tr>\r\n                                    <td>\r\n                                        Please find the List of Employee marked for Release of Salary.<br/>\r\n                                        " + strTbl + "\r\n                                    </td>\r\n                                </tr>\r\n                                <tr>\r\n                                    <td><br/><br/><br/>\r\n                                        Thanks<br/>\r\n                                        Northwind Freight Co.<br/>\r\n                                        Payroll Team<br/><br/>\r\n                                    </td>\r\n                                </tr>\r\n                                <tr>\r\n                                    <td>\r\n                                        <b> ********* This is a System Generated Mail Please Do not Reply ************ </b>\r\n                                    </td>\r\n                                </tr>";

                            string fromEmail = "Unhold salary<donotreply@company.example>";
                            string replyEmail = "";
                            // The only direct recipient is the address found for the division. The
                            // cc and bcc lists below are the same for every division.
                            string toEmail = CFO;
                            string ccEmail = "person1@company.example,hr.mis@company.example,hr.data@company.example";
                            string bccEmail = "itcom.crpo@company.example,person2@company.example,web.admin@company.example";

                            // The returned string is the service's reply, passed through
                            // unchanged.
                            string status = sendEmail(fromEmail, replyEmail, toEmail, ccEmail, bccEmail, emailSubject, emailBody);

                            // Rows are flagged only when the mail service reply, trimmed, is
                            // exactly "SENT". Any other reply, or none, leaves MAIL_SENT at 'N', so
                            // the same division is mailed again on the next run.
                            if (status != null && status.Trim() == "SENT")
                            {
                                // This uses the same filter as the mailed table, so exactly the
                                // employees listed in the mail are flagged.
                                foreach (DataRow dr in ds.Tables[0].AsEnumerable().Where(x => x.Field<string>("DIVISION_CODE") == division))
                                {
                                    try
                                    {
                                        // Each employee gets its own transaction. A failing update
                                        // is rolled back and reported, the loop moves on, so one bad row
                                        // leaves the others flagged. That row stays unflagged and
                                        // is mailed again next run.
                                        obj.Trans_Begin();
                                        // The update matches on EMP_CODE and PAYROLL_PERIOD_ID.
                                        // Every hold row with both values is flagged, including
                                        // any that did not appear in the mail.
                                        obj.QueryParamExec("UPDATE HTM_PAYROLL_HOLD_MAST " +
                                                            "SET MAIL_SENT='Y'" +
                                                            "WHERE EMP_CODE=:EMP_CODE AND PAYROLL_PERIOD_ID=:PROC_ID",
                                                            new OracleParameter(":EMP_CODE", dr["EMP_CODE"].ToString()),
                                                            new OracleParameter(":PROC_ID", dr["PAYROLL_PERIOD_ID"].ToString()));
                                        obj.Trans_Commit();
                                    }
                                    catch (Exception e)
                                    {
                                        obj.Trans_Rollback();
                                        Console.Error.WriteLine(e);
                                        // Only the exit code records the failure. The remaining
                                        // rows are still processed, and the run ends normally with
                                        // code 1.
                                        Environment.ExitCode = 1;
                                    }
                                }
                            }
                        }
                    }
                }
                // A failure in the query, a lookup or a mail call ends the whole run; the outer
                // catch writes it to standard error and the exit code is 1. Divisions already
                // handled keep their flags.
                ds = null;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Environment.ExitCode = 1;
            }
            finally
            {
                // Runs even after a reported exception, so the connection is released on every
                // exit path.
                obj.closecon();
            }
        }


        #region Mail
        /// <summary>
        /// Wraps the caller's rows in a full HTML page with a style block and an outer table, then
        /// sends it. Exceptions from the service call are not caught here, so they reach Main's
        /// outer catch and end the run.
        /// </summary>
        private static string sendEmail(string fromEmail, string replyEmail, string toEmail, string ccEmail, string bccEmail, string emailSubject, string emailBody)
        {
            // The rows are placed inside a table with cellpadding 3 and cellspacing 0. This table
            // supplies the element the caller's tr rows need.
            emailBody = "<html>" +
                            "<head>" +
                                "<style>" +
                                "   .hdr1{text-align:center; font-size:12pt;font-weight:bold;border-top:solid 1px #afafaf;border-left:solid 1px #afafaf;border-bottom:solid 1px #afafaf;}" +
                                "   .hdr2{text-align:center; font-size:12pt;font-weight:bold;border-top:solid 1px #afafaf;border-left:solid 1px #afafaf;border-right:solid 1px #afafaf;border-bottom:solid 1px #afafaf;}" +
                                "   .dtl1{border-left:solid 1px #afafaf;border-bottom:solid 1px #afafaf;}" +
                                "   .dtlSN{border-left:solid 1px #afafaf;border-bottom:solid 1px #afafaf;text-align:center;}" +
                                "   .dtl2{border-left:solid 1px #afafaf;border-right:solid 1px #afafaf;border-bottom:solid 1px #afafaf;text-align:center;}" +
                                "   .dtlTop1{border-top:solid 1px #afafaf;border-left:solid 1px #afafaf;border-bottom:solid 1px #afafaf;}" +
                                "   .dtlTopSN{border-top:solid 1px #afafaf;border-left:solid 1px #afafaf;border-bottom:solid 1px #afafaf;text-align:center;}" +
                                "   .dtlTop2{border-top:solid 1px #afafaf;border-left:solid 1px #afafaf;border-right:solid 1px #afafaf;border-bottom:solid 1px #afafaf;text-align:center;}" +
                                "   .tableClass{font-size:11pt;font-family:Calibri;}" +
                                "</style>" +
                            "</head>" +
                            "<body>" +
                                "<table cellpadding='3' cellspacing='0' style='font-size:11pt;font-family:Calibri;'>" +
                                    emailBody +
                                "</table>" +
                                "<br/><br/>" +
                            "</body>" +
                        "</html>";

            // The subject and addresses are passed to the service exactly as received, and the
            // reply string goes back to Main without any check.
            return mailWS.MailSendReplyToWithSecurity(fromEmail, replyEmail, toEmail, ccEmail, bccEmail, emailSubject, emailBody, "itcom.crpo@company.example", "YOUR_MAIL_PASSWORD");
        }
        #endregion Mail
    }
}
