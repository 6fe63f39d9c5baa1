using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.Net;

namespace SBS_Entegrasyon.Providers
{
    public class PublicInvoice : IDisposable
    {
        private readonly WebClient _client = new WebClient();
        public bool OtomatikFatura { get; set; }

        /// <summary>
        /// Posts the invoice of transaction islemNo (tblIslem) to the e-invoice service at setting
        /// EFaturaUrl. Sucess is false when there is no such transaction or the service refuses it.
        /// </summary>
        public GenericReturn CreateInvoice(string constr, decimal islemNo, int tip)
        {
            GenericReturn _return = new GenericReturn();
            NameValueCollection _form = new NameValueCollection();
            using (SqlConnection _con = new SqlConnection(constr))
            using (SqlCommand _cmd = new SqlCommand("select VergiNo, Tutar from tblIslem where IslemNo=@IslemNo", _con))
            {
                _cmd.Parameters.AddWithValue("@IslemNo", islemNo);
                _con.Open();
                using (SqlDataReader _dr = _cmd.ExecuteReader())
                {
                    if (!_dr.Read())
                        return _return;
                    _form.Add("VergiNo", Convert.ToString(_dr["VergiNo"], CultureInfo.InvariantCulture));
                    _form.Add("Tutar", Convert.ToString(_dr["Tutar"], CultureInfo.InvariantCulture));
                }
            }
            _form.Add("IslemNo", islemNo.ToString(CultureInfo.InvariantCulture));
            _form.Add("OtomatikFatura", OtomatikFatura.ToString());
            _form.Add("Tip", tip.ToString(CultureInfo.InvariantCulture));
            try
            {
                _client.UploadValues(ConfigurationManager.AppSettings.Get("EFaturaUrl"), _form);
                _return.Sucess = true;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // The service answered with an error status: the invoice is refused.
            }
            return _return;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
