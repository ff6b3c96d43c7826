/*
 * Runs SQL text and stored procedures against a database whose connection string the caller
 * supplies, through one SqlConnection held by each instance. Each query method builds a command on
 * that connection, opens it if needed, runs it and closes it again. GetDataTable(string) and
 * ExecuteNonQuery run their command only when the connection is closed at entry. BaglantıDurumu
 * opens the connection and leaves it open. Failures are appended to Hatalar.log and reported
 * through the return value: null, an empty table, 0 or -1.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;

namespace Dravidor.Otomasyon.Data
{
    public class MerkezData
    {
        /// <summary>
        /// Set only in the constructor and shared by every method, so state left by one call is
        /// what the next call sees.
        /// </summary>
        private  SqlConnection myConnection;

        /// <summary>
        /// No connection is opened here; SqlConnection only parses the string, throwing on a
        /// malformed one.
        /// </summary>
        public MerkezData(string connectString)
        {
            myConnection = new SqlConnection(connectString);
        }

        /// <summary>
        /// Opens unconditionally, so a call while the connection is already open makes Open throw;
        /// that is logged and the method returns 0, the same value as a command that affected no
        /// rows.
        /// </summary>
        private int fSQLProcedureExecuteNonQuery(string text, SqlParameter[] parameterList)
        {
            int retVal = 0;

            try
            {
                myConnection.Open();
                SqlCommand mycommand = new SqlCommand(text, myConnection);
                mycommand.CommandType = CommandType.StoredProcedure;
                foreach (SqlParameter param in parameterList)
                {
                    if (param != null)
                    {
                        mycommand.Parameters.Add(param);
                    }
                }
                retVal = mycommand.ExecuteNonQuery();
                // A SqlParameter may belong to only one command's collection at a time; clearing
                // lets the caller reuse the same parameter objects on another command.
                mycommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :Execute Non Query " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
                retVal = 0;
            }
            finally
            {
                myConnection.Close();
            }
            return retVal;
        }

        /// <summary>
        /// No CommandType is set, so cmdText runs as plain text; if opening or executing fails, the
        /// empty table created above is returned.
        /// </summary>
        public DataTable MyReader(string cmdText)
        {
            DataTable dt = new DataTable();
            SqlCommand myCommand = new SqlCommand(cmdText, myConnection);

            try
            {
                myCommand.Connection.Open();
                dt.Load(myCommand.ExecuteReader());
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :MyReader " + DateTime.Now + "\r\n";
                // The SQL text goes into the log too, which the methods taking parameter arrays do
                // not do.
                hata += "SqlCmd[" + cmdText + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
            }
            finally
            {
                myCommand.Connection.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns the first column of the first row; null when there are no rows or the query
        /// fails, and DBNull.Value when that cell is SQL NULL, so callers must check both.
        /// </summary>
        public object MyScalar(string text)
        {
            object returnValue = null;
            SqlCommand myCommand = new SqlCommand(text, myConnection);
            try
            {
                myCommand.Connection.Open();
                returnValue = myCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :MyScalar " + DateTime.Now + "\r\n";
                hata += "SqlCmd[" + text + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
            }
            finally
            {
                myCommand.Connection.Close();
            }
            return returnValue;
        }
     
        /// <summary>
        /// Opens only if closed, skips null parameter slots, and always closes in finally, even
        /// when the connection was already open on entry; returns null after logging on error.
        /// </summary>
        public DataTable GetDataTable(string SPAdi, SqlParameter[] paramaters)
        {
            try
            {
                DataTable dt = new DataTable();
                SqlDataAdapter da = new SqlDataAdapter();
                #region her komutda kontrol edilebilir
                if (myConnection.State == ConnectionState.Closed)
                    myConnection.Open();
                #endregion
                SqlCommand comd = new SqlCommand(SPAdi, myConnection);
                comd.CommandType = System.Data.CommandType.StoredProcedure;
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
        /// Runs sqlTxt as text only when the connection is closed at entry; in any other state the
        /// table comes back empty, with no query run and nothing logged.
        /// </summary>
        public DataTable GetDataTable(string sqlTxt)
        {
            DataTable dtGetTable = new DataTable();
            try
            {
                SqlCommand mycommand = new SqlCommand(sqlTxt, myConnection);
                if (mycommand.Connection.State == ConnectionState.Closed)
                {
                    mycommand.Connection.Open();
                    SqlDataAdapter da = new SqlDataAdapter(mycommand);
                    da.Fill(dtGetTable);
                    da.Dispose();
                    mycommand.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :GetDataTable " + DateTime.Now + "\r\n";
                hata += "SqlCmd[" + sqlTxt + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
                myConnection.Close();
            }
            return dtGetTable;
        }

        public DataTable GetDataTableByStoredProcedure(string SPAdi)
        {
            // The single slot stays null; GetDataTable skips null entries, so the procedure runs
            // with no parameters while foreach still has an array to walk.
            SqlParameter[] param = new SqlParameter[1];
            return GetDataTable(SPAdi, param);
        }

        /// <summary>
        /// Returns the affected-row count when the command runs, 0 when the connection was not
        /// closed at entry so nothing ran, and -1 after a logged error; finally closes the
        /// connection in every case.
        /// </summary>
        public int ExecuteNonQuery(string sqlTxt, SqlParameter[] parameterList, bool IsCommandTypeText)
        {
            SqlCommand myCommand;
            try
            {
                myCommand = new SqlCommand(sqlTxt, myConnection);
                if (IsCommandTypeText == true)
                    myCommand.CommandType = CommandType.Text;
                else
                    myCommand.CommandType = CommandType.StoredProcedure;

                foreach (SqlParameter paramater in parameterList)
                    myCommand.Parameters.Add(paramater);

                if (myCommand.Connection.State == ConnectionState.Closed)
                {
                    myCommand.Connection.Open();
                    return myCommand.ExecuteNonQuery();
                }
                return 0;
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :ExecuteNonQuery " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);

                return -1;
            }
            finally
            {
                myConnection.Close();
            }

        }

        public SqlParameter CreateParameter(string pName, SqlDbType dbType, Object value)
        {

            SqlParameter paramater = new SqlParameter();
            paramater.ParameterName = pName;
            paramater.SqlDbType = dbType;
            paramater.Value = value;
            return paramater;
        }

        /// <summary>
        /// Runs a parameterised text query only when BaglantıDurumu reports 1 (just opened) or 4
        /// (already open). Any other state yields an empty table. The connection is closed afterwards.
        /// </summary>
        public DataTable SQLCalistirDT(string SelectText, SqlParameter[] parameters)
        {
            SqlDataAdapter SqlDa = new SqlDataAdapter();
            DataTable Dt = new DataTable();
            try
            {
                // BaglantıDurumu opens a closed connection itself, so 1 means it was opened just
                // now; 2, 3 and 5 skip the query, and an exception from that Open lands in the
                // catch below.
                int Durum = BaglantıDurumu();
                if (Durum == 1 || Durum == 4)
                {
                    SqlCommand SqlCmd = new SqlCommand(SelectText, myConnection);
                    SqlCmd.CommandType = CommandType.Text;
                    // No null check here, so every element must be a real SqlParameter.
                    foreach (SqlParameter par in parameters) { SqlCmd.Parameters.Add(par); }
                    //Sqlda hazırlanır tanımlanır
                    SqlDa.SelectCommand = SqlCmd;
                    //datatable doldurulur
                    SqlDa.Fill(Dt);
                }
            }
            catch (Exception ex)
            {
                string hata = "IslemAdi :SQLCalistirDT " + DateTime.Now + "\r\n";
                hata += "Hata :" + ex.Message + "\r\n";
                hata += "___________________________________" + "\r\n";
                File.AppendAllText("Hatalar.log", hata);
            }
            finally
            {
                myConnection.Close();
            }
            return Dt;
        }


        /// <summary>
        /// Wraps the single filled table in a new DataSet; on error it logs, closes the connection
        /// and returns null.
        /// </summary>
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

        /// <summary>
        /// Maps the state to a code, opening a closed connection on the way and leaving it open;
        /// exceptions from Open propagate. Example: a fresh instance returns 1 and is then open, so
        /// an immediate second call returns 4. Any untested state gives 5.
        /// </summary>
        public int BaglantıDurumu()
        {
            if (myConnection.State == ConnectionState.Closed)
            {
                myConnection.Open();
                return 1;
            }
            else
            {
                if (myConnection.State == ConnectionState.Connecting)
                {
                    return 2;
                }
                else if (myConnection.State == ConnectionState.Broken)
                {
                    return 3;
                }
                else if (myConnection.State == ConnectionState.Open)
                {
                    return 4;
                }
                return 5;
            }
        }
    }
}
