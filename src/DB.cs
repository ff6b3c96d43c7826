using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Dravidor.Otomasyon.Data
{
    public class DB
    {

        /// <summary>
        /// The one connection every method uses. After a successful constructor it is open, and it
        /// stays open until the first non-query method closes it.
        /// </summary>
        SqlConnection conn;
        /// <summary>
        /// dt and da are replaced on each call of StoredProcedureCalistirDT and both SQLCalistirDT
        /// overloads. GetDataTable and DBSelect declare locals of the same names and leave these
        /// fields alone.
        /// </summary>
        DataTable dt;
        SqlDataAdapter da;

        public DB()
        {
            try
            {
                // If building the connection string fails, it comes back as "" and the
                // SqlConnection constructor or Open then throws, which lands in the catch below.
                conn = new SqlConnection(this.SqlConnStringOlustur());
                conn.Open();
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > Constructor > System Exception Error !" + DateTime.Now + "=>" +
                    " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                // conn is null here when the SqlConnection constructor itself threw, for example
                // on a malformed string.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the string from the first four entries that ReadFile returns for "0050", a path
        /// relative to the current directory: server, database, user id and the password already
        /// decrypted by ReadFile. Example: entries srv, stock, app, &lt;cipher&gt; give "Data
        /// Source=srv;Initial Catalog=stock;User Id=app;password=&lt;plain&gt;;". Values are
        /// inserted verbatim, so none may contain ';'.
        /// </summary>
        public string SqlConnStringOlustur()
        {
            try
            {
                string connString = "";
                DosyaIslemleri dosya = new DosyaIslemleri("0050");
                ArrayList ayarlar = dosya.ReadFile();

                // ayarlar is null when ReadFile failed, including on a bad fourth line, and too
                // short when the file has fewer than four lines; either way an index below throws
                // and the catch returns "".
                connString = connString + "Data Source=" + ayarlar[0].ToString();
                connString = connString + ";Initial Catalog=" + ayarlar[1].ToString();
                connString = connString + ";User Id=" + ayarlar[2].ToString();
                connString = connString + ";password=" + ayarlar[3].ToString() + ";";

                return connString;
            }
            catch (System.Exception ex)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > SqlConnStringOlustur() >" + DateTime.Now + "=>" + " X > " + ex.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                return "";
            }
        }

        public SqlConnection connection()
        {
            return conn;
        }

        /// <summary>
        /// Runs sqlTxt as text, or as a stored procedure name when IsCommandTypeText is false, and
        /// returns the affected-row count. A failure returns 0, the same as a statement that
        /// matched no rows. The finally block closes the shared connection on both paths.
        /// </summary>
        public int ExecuteNonQuery(string sqlTxt, bool IsCommandTypeText)
        {
            try
            {
                SqlCommand command = new SqlCommand(sqlTxt,conn);
                if (IsCommandTypeText)
                {
                    command.CommandType = CommandType.Text;
                }
                else
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                this.OpenConnection();

                return command.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > ExecuteNonQuery > System Exception Error !" + DateTime.Now + "=>" +
                    " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                return 0;
            }
            finally
            {
                this.CloseConnection();

            }

        }

        public int ExecuteNonQuery(string sqlTxt, SqlParameter[] parameterList, bool IsCommandTypeText)
        {
            try
            {
                SqlCommand command = new SqlCommand(sqlTxt, conn);
                if (IsCommandTypeText)
                {
                    command.CommandType = CommandType.Text;
                }
                else
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                // SqlClient lets a SqlParameter sit in only one command's collection, and nothing
                // here removes them, so passing the same instances to a second call throws
                // ArgumentException. That, like a null array, is logged and returns 0.
                foreach(var parameter in parameterList)
                {
                    command.Parameters.Add(parameter);
                }

                this.OpenConnection();

               return command.ExecuteNonQuery();


            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > ExecuteNonQuery > System Exception Error !" + DateTime.Now + "=>" +
                     " SQL => " + sqlTxt + "=>" + " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                return 0;
            }
            finally
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Fill opens the shared connection if it is closed and closes it again afterwards, or
        /// leaves it open if it was open. The table is returned even after a failure, so an error
        /// looks like an empty result except in ERR.txt.
        /// </summary>
        public DataTable GetDataTable(string sqlTxt)
        {
            DataTable dt = new DataTable();
            try
            {
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(sqlTxt, conn));
                da.Fill(dt);
                da.Dispose();

            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > GetDataTable > System Exception Error !" + DateTime.Now + "=>" +
                     " SQL => " + sqlTxt + "=>" + " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }

            return dt;
        }

        /// <summary>
        /// Exact, case-sensitive match against the five names below. Any other key, including null,
        /// takes the default branch and gives Parity.None, the same result as "Hiçbiri".
        /// </summary>
        public System.IO.Ports.Parity GetParity(string Key)
        {
            switch (Key)
            {
                case "Hiçbiri":
                    return System.IO.Ports.Parity.None;
                case "Çift":
                    return System.IO.Ports.Parity.Even;
                case "İşaretsiz":
                    return System.IO.Ports.Parity.Mark;
                case "Tek":
                    return System.IO.Ports.Parity.Odd;
                case "Boşluk":
                    return System.IO.Ports.Parity.Space;
                default:
                    return System.IO.Ports.Parity.None;
            }
        }

        /// <summary>
        /// Exact match: "1.5" gives OnePointFive, but "1,5" or " 1" match no case and, like null,
        /// return StopBits.None through the default branch.
        /// </summary>
        public System.IO.Ports.StopBits GetStopBits(string Key)
        {
            switch (Key)
            {
                case "Hiçbiri":
                    return System.IO.Ports.StopBits.None;
                case "1":
                    return System.IO.Ports.StopBits.One;
                case "1.5":
                    return System.IO.Ports.StopBits.OnePointFive;
                case "2":
                    return System.IO.Ports.StopBits.Two;
                default:
                    return System.IO.Ports.StopBits.None;
            }
        }


        /// <summary>
        /// Calls Open only when the state is not Open, so it does nothing on an open connection.
        /// Errors are logged and swallowed; the caller's command then fails on the closed
        /// connection and is logged again by that caller's catch.
        /// </summary>
        public void OpenConnection()
        {
            try
            {
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();

                }
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > OpenConnection > System Exception Error !" + DateTime.Now + "=>" +
                     " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }



        /// <summary>
        /// Closes unless the state is already Closed. Errors, including a null conn, are logged and
        /// swallowed, so this can run from finally blocks and catch handlers.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (conn.State != System.Data.ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > CloseConnection > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }

        /// <summary>
        /// Runs SPAdi as a stored procedure with the given parameters and returns the affected-row
        /// count, or 0 after logging. Parameter rules are the same as in ExecuteNonQuery.
        /// </summary>
        public int StoredProcedureCalistir(string SPAdi, SqlParameter[] paramaters)
        {
            try
            {
                SqlCommand command = new SqlCommand(SPAdi, conn);
                command.CommandType = CommandType.StoredProcedure;

                foreach (var paramater in paramaters)
                {
                    command.Parameters.Add(paramater);
                }
                this.OpenConnection();
                int adet = command.ExecuteNonQuery();
                // This close is skipped when ExecuteNonQuery throws, which is why the catch closes
                // the connection as well.
                this.CloseConnection();
                return adet;

            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > StoredProcedureCalistir > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                this.CloseConnection();
                return 0;
            }

        }

        public int StoredProcedureCalistir(string SPAdi)
        {
            try
            {
                SqlCommand command = new SqlCommand(SPAdi, conn);
                command.CommandType = CommandType.StoredProcedure;

                this.OpenConnection();
               
                int adet = command.ExecuteNonQuery();
                this.CloseConnection();
                return adet;


            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > StoredProcedureCalistir > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                this.CloseConnection();
                return 0;
            }
        }


        /// <summary>
        /// Fills the dt field from stored procedure SPAdi. dt is assigned before the command is
        /// built, so the catch returns this call's new table rather than one left from an earlier
        /// call.
        /// </summary>
        public DataTable StoredProcedureCalistirDT(string SPAdi, SqlParameter[] paramaters)
        {
            try
            {
                da = new SqlDataAdapter();
                dt = new DataTable();

                SqlCommand command = new SqlCommand(SPAdi, conn);
                command.CommandType = CommandType.StoredProcedure;

                foreach (SqlParameter sqlParamater in paramaters)
                {
                    command.Parameters.Add(sqlParamater);
                }
                // Fill(DataTable) loads only the first result set, so any further result sets of
                // the procedure are ignored.
                da.SelectCommand = command;
                da.Fill(dt);

                return dt;
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > StoredProcedureCalistirDT > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return dt;
            }

        }
        /// <summary>
        /// The adapter builds its own text command from SelectText and the shared connection. On
        /// failure the catch returns dt, normally the empty table created for this call.
        /// </summary>
        public DataTable SQLCalistirDT(string SelectText)
        {

            try
            {

                da = new SqlDataAdapter(SelectText, conn);
                dt = new DataTable();

                da.Fill(dt);

                return dt;

            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > SQLCalistirDT > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return dt;
            }

        }
        public DataTable SQLCalistirDT(string SelectText, SqlParameter[] parameters)
        {
            try
            {
                da = new SqlDataAdapter();
                dt = new DataTable();

                SqlCommand command = new SqlCommand(SelectText, conn);
                command.CommandType = CommandType.Text;

                foreach (var sqlPatameter in parameters)
                {
                    command.Parameters.Add(sqlPatameter);

                }

                da.SelectCommand = command;
                da.Fill(dt);

                return dt;
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > SQLCalistirDT > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return dt;
            }
        }

        /// <summary>
        /// Returns the affected-row count, or -1 on failure. SqlCommand.ExecuteNonQuery also
        /// returns -1 for statements other than INSERT, UPDATE and DELETE, so for those statements
        /// -1 alone does not mean an error.
        /// </summary>
        public int SQLCalistir(string SqlText)
        {
            try
            {
                SqlCommand cmd = new SqlCommand(SqlText, conn);
                cmd.CommandType = CommandType.Text;
                this.OpenConnection();
                int adet = cmd.ExecuteNonQuery();
                this.CloseConnection();
                return adet;
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > SQLCalistir > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                this.CloseConnection();
                return -1;

            }
        }

        /// <summary>
        /// Same as the overload above with ParameterList attached; a null list, or parameters still
        /// held by an earlier command, also give -1.
        /// </summary>
        public int SQLCalistir(string SqlText, SqlParameter[] ParameterList)
        {
            try
            {
                SqlCommand cmd = new SqlCommand(SqlText, conn);
                cmd.CommandType = CommandType.Text;

                foreach (var sqlPatameter in ParameterList)
                {
                    cmd.Parameters.Add(sqlPatameter);
                }

                this.OpenConnection();
                int adet = cmd.ExecuteNonQuery();
                this.CloseConnection();
                return adet;

            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > SQLCalistir > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                this.CloseConnection();
                return -1;
            }
        }

        /// <summary>
        /// For SQL NULL pass DBNull.Value, because SqlClient treats a parameter whose Value is null
        /// as not supplied.
        /// </summary>
        public SqlParameter CreateParameter(string pName, SqlDbType dbType, object value)
        {
            SqlParameter param = new SqlParameter();
            param.ParameterName = pName;
            param.SqlDbType = dbType;
            param.Value = value;
            return param;
        }

        /// <summary>
        /// Loads one DataTable per result set of selectText. Unlike the DataTable methods, a
        /// failure returns null, so test for it before reading Tables.
        /// </summary>
        public DataSet DBSelect(string selectText)
        {
            try
            {
                DataSet ds = new DataSet();
                SqlDataAdapter da = new SqlDataAdapter(selectText, conn);
                da.Fill(ds);
                return ds;
            }
            catch (System.Exception e)
            {
                string strError = "SQL BAĞLANTISI HATASI! DB Para > DBSelect > System Exception Error !" + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
                return null;

            }

        }
    }
}
