/*
 * Runs end-to-end tests of the CalmeFen pass against stub servers started with python3. One is a
 * SQL Server stub on port 1433 that loads a per-test SQLite file from a seed script; the other is
 * an e-invoice stub on port 8085. With starts one stub, waits for its port, runs the action, then
 * tears the stub down. Tests nest the invoice stub inside WithDatabase so the database outlives
 * it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CalmeFen
{
    public class PassTests
    {
        /// <summary>
        /// Four levels up from the test binaries; stub scripts and sql/schema.sql resolve against
        /// it, and started processes run there.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own GUID-named temp
        /// directory.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        static void With(string args, int port, Action action)
        {
            using (Process _p = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false, WorkingDirectory = Root }))
            {
                try
                {
                    // Tries 101 times, 100 ms apart; at i == 100 the filter no longer matches, so
                    // the SocketException escapes and the test fails before action runs.
                    for (int i = 0; ; i++)
                    {
                        try { new TcpClient("127.0.0.1", port).Close(); break; }
                        catch (SocketException) when (i < 100) { Thread.Sleep(100); }
                    }
                    action();
                }
                finally
                {
                    // Waiting for exit frees the port for the next test, and clearing pools drops
                    // connections to the killed server.
                    _p.Kill();
                    _p.WaitForExit();
                    SqlConnection.ClearAllPools();
                }
            }
        }

        void WithDatabase(string sql, Action action)
        {
            File.WriteAllText(Path.Combine(_dir, "rows.sql"), sql);
            With("stubs/sqlserver.py " + Path.Combine(_dir, "db.sqlite") + " " + Path.Combine(_dir, "rows.sql"), 1433, action);
        }

        /// <summary>
        /// Joins the first two columns of each row as "a:b" with spaces, e.g. rows (1,1),(2,0) give
        /// "1:1 2:0"; no rows give "".
        /// </summary>
        static string Query(string sql)
        {
            List<string> _rows = new List<string>();
            using (SqlConnection _con = new SqlConnection(ConfigurationManager.AppSettings.Get("Constr")))
            using (SqlCommand _cmd = new SqlCommand(sql, _con))
            {
                _con.Open();
                using (SqlDataReader _dr = _cmd.ExecuteReader())
                    while (_dr.Read())
                        _rows.Add(_dr[0] + ":" + _dr[1]);
            }
            return string.Join(" ", _rows);
        }

        /// <summary>
        /// OtomatikFatura rows 1–3 are pending and 4 is already 1; transaction 3 has no tblIslem
        /// row.
        /// </summary>
        static readonly string Rows = File.ReadAllText(Path.Combine(Root, "sql/schema.sql")) +
            "INSERT INTO tblIslem VALUES (1, '1234567890', 100.5), (2, '123', 50);\n" +
            "INSERT INTO OtomatikFatura (IslemNo, Statu) VALUES (1, 0), (2, 0), (3, 0), (4, 1);\n";

        [Fact]
        public void PassMarksAcceptedRowsAndLogsEveryPendingOne()
        {
            WithDatabase(Rows, () => With("stubs/efatura.py", 8085, () =>
            {
                new CalmeFen().Run();
                // Only row 1 becomes 1; every pending row gets a log entry, and row 4 gets none.
                Assert.Equal("1:1 2:0 3:0 4:1", Query("select IslemNo, Statu from OtomatikFatura order by Id"));
                Assert.Equal("1:Başarılı 2:Hatalı 3:Hatalı", Query("select IslemNo, DurumAciklama from tblEntegrasyonLog order by IslemNo"));
            }));
        }

        class Started : CalmeFen
        {
            /// <summary>
            /// Exposes the protected OnStart so the test can call it directly.
            /// </summary>
            public void Start() { OnStart(null); }
        }

        [Fact]
        public void StartReturnsWhileThePassWaitsForTheInvoiceService()
        {
            // The listener never accepts, so an invoice request hangs; OnStart must still return
            // within 5000 ms.
            TcpListener _efatura = TcpListener.Create(8085);
            _efatura.Start();
            WithDatabase(Rows, () =>
            {
                Stopwatch _watch = Stopwatch.StartNew();
                new Started().Start();
                Assert.InRange(_watch.ElapsedMilliseconds, 0, 5000);
                _efatura.Stop();
            });
        }

        [Fact]
        public void FailingStatementEndsThePassInTheEventLog()
        {
            // Sends Mono's event log to files under _dir/Application, read back at the end.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _dir);
            // Without tblIslem the pass fails; both rows must stay 0 and the SQLite error must
            // reach the event log.
            WithDatabase("CREATE TABLE OtomatikFatura (Id INTEGER PRIMARY KEY, IslemNo decimal(18,0), Statu int DEFAULT 0);\n" +
                "INSERT INTO OtomatikFatura (IslemNo) VALUES (1), (2);\n", () =>
            {
                new CalmeFen().Run();
                Assert.Equal("1:0 2:0", Query("select IslemNo, Statu from OtomatikFatura order by Id"));
            });
            string _log = string.Concat(Directory.GetFiles(Path.Combine(_dir, "Application"), "*.log").Select(File.ReadAllText));
            Assert.Contains("no such table: tblIslem", _log);
        }
    }
}
