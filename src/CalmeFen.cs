/*
 * Turns pending rows of the OtomatikFatura table into invoices in one background pass per start.
 * For each row with Statu 0, the row's IslemNo and the connection string go to
 * PublicInvoice.CreateInvoice. On success the row's Statu becomes 1. The row then gets a line in
 * tblEntegrasyonLog marked Başarılı or Hatalı. Reading, updating and logging all share one open
 * connection, and an exception anywhere goes to the Windows Application event log as an error.
 */
using SBS_Entegrasyon.Providers;
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace CalmeFen
{
    public partial class CalmeFen : ServiceBase
    {
        /// <summary>
        /// Null until OnStart assigns it, so Run can only Join after its own call to OnStart has
        /// set this field.
        /// </summary>
        private System.Threading.Thread _pass;
        public CalmeFen()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs the same single pass as a service start, with no arguments and without the service
        /// control manager, and waits for it to end.
        /// </summary>
        public void Run()
        {
            this.OnStart(new string[0]);
            _pass.Join();
        }
        /// <summary>
        /// All work happens once, on a thread started here. OnStop is empty and nothing repeats,
        /// so rows added later wait for the next start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _pass = new System.Threading.Thread(() =>
            {
                // One PublicInvoice serves every row of the pass and is disposed when the pass
                // ends, whether it finishes normally or after a caught exception.
                using (PublicInvoice _GIB = new PublicInvoice()) 
                {
                    _GIB.OtomatikFatura = true;
                    // This connection string is read once and used both to open the local
                    // connection and as the first argument to CreateInvoice.
                    string _constr = ConfigurationManager.AppSettings.Get("Constr");
                    try
                    {
                        using (System.Data.SqlClient.SqlConnection _con = new System.Data.SqlClient.SqlConnection(_constr))
                        {
                            _con.Open();
                            using (System.Data.SqlClient.SqlCommand _comm = new System.Data.SqlClient.SqlCommand()) 
                            {
                                _comm.Connection = _con;
                                // Only rows with Statu 0 are picked, so a row whose invoice failed
                                // keeps Statu 0 and is tried again on the next start.
                                _comm.CommandText = "SELECT * FROM OtomatikFatura where Statu=0 ";
                                _comm.CommandType = CommandType.Text;

                                using (System.Data.SqlClient.SqlDataReader _dr = _comm.ExecuteReader()) 
                                {
                                    if (_dr.HasRows)
                                    {
                                        while (_dr.Read())
                                        {
                                            int _Id = _dr["Id"].ChangeType<int>();
                                            decimal _IslemNo = _dr["IslemNo"].ChangeType<decimal>();

                                            GenericReturn _return = _GIB.CreateInvoice(_constr, _IslemNo, 0);

                                            // Statu is set to 1 only when CreateInvoice reports
                                            // success, so a row is never marked done after a
                                            // failed call.
                                            if (_return.Sucess)
                                            {
                                                using (System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand())
                                                {
                                                    _cmd.Connection = _con;
                                                    _cmd.CommandText = "update OtomatikFatura set Statu=1 where Id=@Id";
                                                    _cmd.Parameters.AddWithValue("@Id", _Id);
                                                    _cmd.CommandType = CommandType.Text;
                                                    _cmd.ExecuteNonQuery();
                                                }
                                            }
                           
                                            // The log line is written after success and after
                                            // failure alike; EntegrasyonNo stays empty, and
                                            // getdate() stamps the time on the database server.
                                            string _DurumAciklama = _return.Sucess ? "Başarılı" : "Hatalı";
                                            using (System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand())
                                            {
                                                _cmd.Connection = _con;
                                                _cmd.CommandText = "insert into tblEntegrasyonLog(IslemNo,EntegrasyonNo,EntegrasyonTip,DurumAciklama,DurumTarihi) Values(@IslemNo, '', 'OtomatikGönderim', @DurumAciklama, getdate()) ";
                                                _cmd.Parameters.AddWithValue("@IslemNo", _IslemNo);
                                                _cmd.Parameters.AddWithValue("@DurumAciklama", _DurumAciklama);
                                                _cmd.CommandType = CommandType.Text;
                                                _cmd.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                            }
                        }
         
                    }
                    catch (Exception ex)
                    {
                        // Any exception lands here and ends the whole pass, from opening the
                        // connection to an error on a single row. Rows not yet read keep Statu 0
                        // for the next start.
                        using (System.Diagnostics.EventLog _eventLog = new System.Diagnostics.EventLog("Application"))
                        {
                            _eventLog.Source = "Application";
                            _eventLog.WriteEntry(ex.Message, EventLogEntryType.Error);
                        }
                    }
                }
            });
            // OnStart returns right after this, so the service reports itself started while the
            // pass is still running.
            _pass.Start();
        }
        protected override void OnStop()
        {
        }
    }
}
