/*
 * Seeds rows in the shared database, runs the built program, and checks what it mailed and
 * flagged. The constructor reads the HRMS connection string from the executable's own config file,
 * so the tests and the program use the same tables. It then empties those tables so no rows carry
 * over from one test to the next. Each test seeds rows through Cfo and Hold and calls Run. It then
 * checks the returned mail texts and reads the flag with MailSent.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Npgsql;
using Xunit;

namespace UnholdEmployee.Tests
{
    /// <summary>
    /// Each test puts its own rows into the tables, runs the built program under mono as a user
    /// does, and reads back the mail stand-in's outbox and MAIL_SENT. Needs stubs/start first.
    /// </summary>
    public class UnholdEmployeeTests : IDisposable
    {
        static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        static readonly string Exe = Path.Combine(Root, "src", "bin", "Debug", "net48", "UnholdEmployee.exe");
        static readonly string Outbox = Path.Combine(Root, "stubs", "outbox");

        readonly NpgsqlConnection db;

        public UnholdEmployeeTests()
        {
            // OpenExeConfiguration reads the config file that sits beside the given executable,
            // not the test runner's own config.
            var config = ConfigurationManager.OpenExeConfiguration(Exe);
            db = new NpgsqlConnection(config.ConnectionStrings.ConnectionStrings["HRMS"].ConnectionString);
            db.Open();
            foreach (var table in new[] { "HTM_PAYROLL_HOLD_MAST", "HTM_EMPLOYEE", "HTM_BRANCH_SUPERVISOR", "HTT_COMMUNICATION", "HTM_BRANCH_TLOG" })
                Exec("DELETE FROM " + table);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void MailsEachDivisionsCfoItsEmployeesAndFlagsThem()
        {
            Cfo("D1", "TCRP", "9", "EMAIL - OFFICIAL", "cfo.one@company.example");
            Cfo("D2", "CRPO", "9", "EMAIL - OFFICIAL", "cfo.two@company.example");
            Hold("E1", "D1", "UNHOLD", "202611", null, "Documents received");
            // E2 is flagged "N" rather than NULL, and the test expects it to be listed and flagged
            // just like E1.
            Hold("E2", "D1", "UNHOLD", "202611", "N", "Audit cleared");
            Hold("E3", "D2", "UNHOLD", "202611", null, "Rejoined duty");

            var mails = Run();

            Assert.Equal(2, mails.Length);
            // The trailing "\n" anchors the match to the end of the To line, so a longer address
            // with the same start cannot match.
            var one = Assert.Single(mails, m => m.Contains("To: cfo.one@company.example\n"));
            Assert.Contains(Listed("E1", "Documents received"), one);
            Assert.Contains(Listed("E2", "Audit cleared"), one);
            // "E3-" is how an employee's cell begins in Listed's markup, for example "E3-Name of
            // E3".
            Assert.DoesNotContain("E3-", one);
            var two = Assert.Single(mails, m => m.Contains("To: cfo.two@company.example\n"));
            Assert.Contains(Listed("E3", "Rejoined duty"), two);
            Assert.DoesNotContain("E1-", two);
            Assert.All(new[] { "E1", "E2", "E3" }, e => Assert.Equal("Y", MailSent(e, "202611")));
        }

        [Fact]
        public void ListsAndFlagsOnlyUnmailedUnholdRowsOfTheListedPeriod()
        {
            Cfo("D1", "TCRP", "9", "EMAIL - OFFICIAL", "cfo.one@company.example");
            Hold("E1", "D1", "UNHOLD", "202611", null, "Released now");
            Hold("E1", "D1", "HOLD", "202610", null, "Other period held");
            Hold("E2", "D1", "HOLD", "202611", null, "Still held");
            Hold("E3", "D1", "UNHOLD", "202611", "Y", "Mailed before");

            var mail = Assert.Single(Run());

            Assert.Contains(Listed("E1", "Released now"), mail);
            Assert.DoesNotContain("Other period held", mail);
            Assert.DoesNotContain("Still held", mail);
            Assert.DoesNotContain("Mailed before", mail);
            Assert.Equal("Y", MailSent("E1", "202611"));
            // The 202610 row exists but holds NULL. ExecuteScalar returns DBNull for it, and the
            // as-cast turns that into null.
            Assert.Null(MailSent("E1", "202610"));
            Assert.Null(MailSent("E2", "202611"));
            Assert.Equal("Y", MailSent("E3", "202611"));
            // A second run is expected to send nothing, because every UNHOLD row for the period is
            // now flagged.
            Assert.Empty(Run());
        }

        [Fact]
        public void LeavesDivisionsWithoutASentMailUnflaggedForALaterRun()
        {
            Cfo("D1", "TCRP", "9", "EMAIL - OFFICIAL", "cfo.one@company.example");
            // D2 to D5 each differ from D1 in exactly one field: branch code, branch activity,
            // communication type, or address. Only D1 is expected to be mailed.
            Cfo("D2", "XXXX", "9", "EMAIL - OFFICIAL", "cfo.two@company.example");
            Cfo("D3", "CRPO", "1", "EMAIL - OFFICIAL", "cfo.three@company.example");
            Cfo("D4", "PCRP", "9", "EMAIL - PERSONAL", "cfo.four@company.example");
            Cfo("D5", "LHO", "9", "EMAIL - OFFICIAL", "no address");
            foreach (var n in new[] { "1", "2", "3", "4", "5" })
                Hold("E" + n, "D" + n, "UNHOLD", "202611", null, "Released");

            var mail = Assert.Single(Run());

            Assert.Contains("To: cfo.one@company.example\n", mail);
            Assert.Equal("Y", MailSent("E1", "202611"));
            Assert.All(new[] { "E2", "E3", "E4", "E5" }, e => Assert.Null(MailSent(e, "202611")));
        }

        static string FindRoot(string dir)
        {
            // TrimEnd is needed because BaseDirectory ends with a separator, and
            // GetDirectoryName("a/b/") returns "a/b" rather than the parent. If no ancestor holds
            // stubs, the loop reaches the root, GetDirectoryName returns null, and Path.Combine
            // throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        static string Listed(string emp, string remarks)
        {
            // The name part matches what Hold stores: Listed("E1", "Released now") expects
            // "E1-Name of E1" followed by the remarks cell.
            return "<td class='dtl1'>" + emp + "-Name of " + emp + "</td><td class='dtl2'>" + remarks + "</td>";
        }

        NpgsqlCommand Command(string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(sql, db);
            // The names p0, p1 and so on line up with the @p0 and @p1 placeholders in the SQL. A
            // null value is sent as DBNull so that it binds SQL NULL.
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        void Exec(string sql, params object[] values)
        {
            using (var cmd = Command(sql, values))
                cmd.ExecuteNonQuery();
        }

        void Hold(string emp, string division, string status, string period, string mailSent, string remarks)
        {
            // NOT EXISTS keeps a single HTM_EMPLOYEE row when the same employee is held in two
            // periods, as E1 is in the second test.
            Exec("INSERT INTO HTM_EMPLOYEE (EMP_CODE, FULL_NAME) SELECT @p0, @p1 WHERE NOT EXISTS (SELECT 1 FROM HTM_EMPLOYEE WHERE EMP_CODE=@p0)", emp, "Name of " + emp);
            Exec("INSERT INTO HTM_PAYROLL_HOLD_MAST (EMP_CODE, DIVISION_CODE, STATUS, PAYROLL_PERIOD_ID, MAIL_SENT, UNHOLD_REMARKS) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                 emp, division, status, period, mailSent, remarks);
        }

        void Cfo(string division, string branch, string activity, string communicationType, string address)
        {
            // The branch code is also used as the region code. "CFO-" plus the division is the key
            // that links the supervisor row to its HTT_COMMUNICATION row.
            Exec("INSERT INTO HTM_BRANCH_SUPERVISOR (BRANCH_CODE, REGION_CODE, DIVISION_CODE, DIVISIONAL_CFO) VALUES (@p0, @p0, @p1, @p2)", branch, division, "CFO-" + division);
            Exec("INSERT INTO HTM_BRANCH_TLOG (BRANCH_CODE, BRANCH_ACTIVITY) VALUES (@p0, @p1)", branch, activity);
            Exec("INSERT INTO HTT_COMMUNICATION (EMP_CODE, COMMUNICATION_TYPE, COMM_VALUE) VALUES (@p0, @p1, @p2)", "CFO-" + division, communicationType, address);
        }

        string[] Run()
        {
            // Deleting the outbox first means the returned files come only from this run. If no
            // outbox appears afterwards, no mail was sent and an empty array is returned.
            if (Directory.Exists(Outbox))
                Directory.Delete(Outbox, true);
            // The executable path is quoted so a path with spaces stays one argument. WaitForExit
            // makes sure all mails and flags are written before they are read.
            using (var program = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false }))
                program.WaitForExit();
            return Directory.Exists(Outbox) ? Directory.GetFiles(Outbox).Select(File.ReadAllText).ToArray() : new string[0];
        }

        string MailSent(string emp, string period)
        {
            using (var cmd = Command("SELECT MAIL_SENT FROM HTM_PAYROLL_HOLD_MAST WHERE EMP_CODE=@p0 AND PAYROLL_PERIOD_ID=@p1", new object[] { emp, period }))
                return cmd.ExecuteScalar() as string;
        }
    }
}
