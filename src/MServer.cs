/*
 * Checks whether the machine can reach the internet, and runs queries against SQL Server through
 * one SqlConnection per instance. The constructor binds that connection to a fixed local database.
 * ConnString runs a stored procedure there and builds a login string from the first returned row.
 * The query methods close the shared connection again after use. On any exception they append an
 * entry to Hatalar.log and return null instead of throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Net;
using System.Runtime.InteropServices;


namespace Dravidor.Otomasyon.Data
{
    public class MServer
    {

        /// <summary>
        /// Created once in the constructor and reused by every query method, so all calls on one
        /// instance share its open or closed state.
        /// </summary>
        private SqlConnection myConnection;

        /// <summary>
        /// Static, so both fields are shared by every instance; GetServerName and GetDatabaseName
        /// return these values rather than anything read from myConnection.
        /// </summary>
        public static string ServerName = "";
        public static string DatabaseName = "";
        /// <summary>
        /// Win32 wininet call that returns true when Windows reports a network connection; the
        /// flags written to Description are ignored by the callers here.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public MServer()
        {
            
            // Fixed string: the server and database come neither from ServerName, DatabaseName nor
            // the Settings class.
            string connString = "Data Source=.;Initial Catalog=DRAVIDOR_TEST;Integrated Security=True";
            myConnection = new SqlConnection(connString);
        }

        private static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        public static bool IsConnectionInfo()
        {
            return IsConnectedToInternet();
        }

        public static string ConnectionInfo()
        {
            string Status;
            if (IsConnectedToInternet())
            {
                Status = "Connected to Internet";
            }
            else
            {
                Status = "Not connected to Internet";
            }

            return Status;
        }

        /// <summary>
        /// Internet Bağlantısı 100% sağlanır.
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectGoogle()
        {
            // WebClient raises WebException for DNS failures and error statuses, so any failure of
            // the first host falls through to the second; only when both fail does the method
            // return false.
            try
            {
                // generate_204 answers 204 with an empty body, so an answer at all means connected.
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://google.com/generate_204"))
                    return true;
            }
            catch
            {
                try
                {
                    using (WebClient client = new WebClient())
                    using (client.OpenRead("http://clients3.google.com/generate_204"))
                        return true;
                }
                catch (Exception) { }
            }
            return false;
        }

        public string ConnString(Guid DagiticiID)
        {
            // The third argument false makes the text-or-procedure overload call the name as a
            // stored procedure with @d_ID.
            SqlParameter[] param = new SqlParameter[1] { CreateParameter("@d_ID", SqlDbType.UniqueIdentifier, DagiticiID) };
            DataTable dt = GetDataTable("Sp_DagiticiVSDatasource_Get", param, false);

            // Only row 0 is read and it must have Datasource, InitialCatalog, UserID and Password
            // columns; an empty result, or the null GetDataTable returns after a logged error,
            // makes this indexing throw.
            return "Data Source=" + dt.Rows[0]["Datasource"].ToString() + ";Initial Catalog=" + dt.Rows[0]["InitialCatalog"].ToString() + ";User ID=" + dt.Rows[0]["UserID"].ToString() + ";Password=" + dt.Rows[0]["Password"].ToString() + "";
        }
        
        
        /// <summary>
        /// Sets SqlDbType explicitly so the value is sent with that type rather than one inferred
        /// from the object.
        /// </summary>
        public SqlParameter CreateParameter(string pName, SqlDbType dbType, Object value)
        {

            SqlParameter paramater = new SqlParameter();
            paramater.ParameterName = pName;
            paramater.SqlDbType = dbType;
            paramater.Value = value;
            return paramater;
        }

        public DataTable GetDataTable(string SPAdi, SqlParameter[] paramaters)
        {
            try
            {
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                #region her komutda kontrol edilebilir
                // Opened here and closed in the finally block, so the connection ends closed
                // whether Fill succeeds or fails.
                if (myConnection.State == ConnectionState.Closed)
                    myConnection.Open();
                #endregion
                SqlCommand comd = new SqlCommand(SPAdi, myConnection);
                comd.CommandType = System.Data.CommandType.StoredProcedure;
                // Null slots are skipped, so callers may pass a partly filled array; a null array
                // itself throws here and ends in the catch branch.
                foreach (var item in paramaters)
                {
                    if (item != null)
                    {
                        comd.Parameters.Add(item);
                    }
                }
                da.SelectCommand = comd;
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {

                string hata = "IslemAdi :GetDataTable " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
                return null;
            }
            finally
            {
                myConnection.Close();
            }

        }

        /// <summary>
        /// Unlike the overload above, this one never opens the connection: SqlDataAdapter.Fill
        /// opens a closed connection and closes it afterwards, and leaves an already open one open.
        /// Null entries are not filtered, so a null element makes Parameters.Add throw and the
        /// method returns null after logging.
        /// </summary>
        public DataTable GetDataTable(string sqlTxt, SqlParameter[] parameterList, bool IsCommandTypeText)
        {
            try
            {
                DataTable dtGetTable = new DataTable();
                SqlCommand mycommand = new SqlCommand(sqlTxt, myConnection);
                if (IsCommandTypeText == true)
                    mycommand.CommandType = CommandType.Text;
                else
                    mycommand.CommandType = CommandType.StoredProcedure;

                foreach (SqlParameter paramater in parameterList)
                    mycommand.Parameters.Add(paramater);

                SqlDataAdapter da = new SqlDataAdapter(mycommand);
                da.Fill(dtGetTable);
                da.Dispose();
                return dtGetTable;
            }
            catch (Exception ex)
            {

                string hata = "IslemAdi :GetDataTable " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
            }
            return null;
        }

        internal string GetDatabaseName()
        {
            return DatabaseName;
        }

        public DataSet getDataSet(string SqlCommand)
        {
            try
            {
                DataSet ds = new DataSet();
                //SqlCmd hazırlanır tanımlanır
                SqlCommand SqlCmd = new SqlCommand(SqlCommand, myConnection);
                if (SqlCmd.Connection.State == ConnectionState.Closed)
                    SqlCmd.Connection.Open();
                SqlDataAdapter SqlDa = new SqlDataAdapter();
                DataTable Dt = new DataTable();
                SqlCmd.CommandType = System.Data.CommandType.Text;
                //Sqlda hazırlanır tanımlanır
                SqlDa.SelectCommand = SqlCmd;
                //datatable doldurulur
                SqlDa.Fill(Dt);
                ds.Tables.Add(Dt);
                // Closed only on success here; the catch branch closes it separately because there
                // is no finally block.
                SqlCmd.Connection.Close();
                return ds;
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :getDataSet " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
                myConnection.Close();
                return null;
            }
        }

        public string GetServerName()
        {
            return ServerName;
        }
        
    }
}
