/*
 * Wraps one SQL Server Compact connection to a local database file and offers per-table helpers
 * for call logs, SMS messages, contacts, calendar items, gallery files, the user profile, a
 * version table and an SMS counter table. Nearly every public method first calls OpenCn, which
 * opens the shared connection only when it is closed. It then builds a SqlCeCommand, runs it and
 * disposes it, leaving the connection open until CloseCn. The rich Is...Exist lookups copy a found
 * row into the caller's object and also set that row's deleted flag back to 0. A row marked by
 * MarkAllForDelete therefore survives DeleteMarkItems only if such a lookup found it in between.
 * SqlCeExceptions are formatted by ShowErrors; most methods then rethrow, a few swallow the error
 * and return a default.
 */
using System;
using System.Collections;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using System.Data;
using Belvizo;
using System.Collections.Generic;

namespace Belvizo
{
	/// <summary>
	/// Data-access class holding one connection for all tables. Some methods take lock(this) and
	/// others do not, so only the locked ones are serialized against each other.
	/// </summary>
	class Database
	{
		/// <summary>
		/// Shared connection used by every query. The constructor assigns it, and ModifiedDatabase
		/// and CreateDatabase assign a new connection object to it. OpenCn, ReadData and CloseCn
		/// switch it between open and closed.
		/// </summary>
		SqlCeConnection cn;
        /// <summary>
        /// When true, both UpdateContact overloads, DeleteContact and DeleteCalendar return true
        /// without touching the database. The calendar update methods and all other tables ignore
        /// this flag. Because IsContactExist reaches the database only through UpdateContact, a
        /// found contact keeps its deleted mark while the flag is set.
        /// </summary>
        bool _bDontUpdate = false;
        public bool bDontUpdate
        {
            get
            {
                return _bDontUpdate;
            }
            set
            {
                _bDontUpdate = value;
            }
        }

        /// <summary>
        /// Set to true only when the constructor built the connection object without a
        /// SqlCeException. The constructor never calls Open, so this flag does not show whether the
        /// file can actually be opened.
        /// </summary>
        bool _isDatabaseExist = false;
        public bool isDatabaseExist
        {
            get
            {
                return _isDatabaseExist;
            }
        }
        /// <summary>
        /// Connection string shared by the constructor, ModifiedDatabase, CreateDatabase and the
        /// SqlCeEngine. It also sets the SQL CE Max Buffer Size option to 4096.
        /// </summary>
        private string filename = "Data Source = \\privodexShared\\Belvizo.sdf;"
            + ";SSCE:Max Buffer Size=4096";

		/// <summary>
		/// Only creates the connection object and does not open it; OpenCn or ReadData opens it on
		/// first use. On a SqlCeException the error is shown, cn stays null and isDatabaseExist
		/// stays false.
		/// </summary>
		public Database()
		{
			try
            {
				cn = new SqlCeConnection(filename); 
                _isDatabaseExist = true;
			}
            catch (SqlCeException ex)
            {
				ShowErrors(ex, "database constructor");
			}
		}

        /// <summary>
        /// Runs a schema script, split on ';', against the existing file. Returns true if every
        /// statement ran; a statement that adds a column already there is skipped and the script
        /// goes on. Any other failing statement stops the loop, so later statements in the script
        /// are not run.
        /// </summary>
        public bool ModifiedDatabase(string schemaFiles)
        {
            // Stays false unless every statement ran or was skipped as an existing column, so the
            // caller can tell whether the schema change finished.
            bool ret = false;
            try
            {
                // FileShare.ReadWrite lets the script be read even while another handle has it
                // open for writing. A missing file raises an IOException-family exception, which
                // the SqlCeException catch below does not handle, so it reaches the caller.
                Stream stmSchema = File.Open(schemaFiles, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                TextReader tReader = new StreamReader(stmSchema);
                String strSchema = tReader.ReadToEnd();
                tReader.Close();
                stmSchema.Close();

                // Replaces cn with a fresh connection, which stays open for the methods that
                // follow.
                cn = new SqlCeConnection(filename);
                cn.Open();

                // Every ';' ends a statement, so the script may contain ';' only as a separator.
                // Any text after the last ';', including trailing whitespace, becomes its own
                // command.
                String[] commands = strSchema.Split(';');
                foreach (String strCommand in commands)
                {
                    SqlCeCommand cmd = new SqlCeCommand(strCommand, this.cn);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlCeException ex)
                    {
                        // Only this one HResult, which is logged as an existing column, is
                        // tolerated. Any other SqlCeException is rethrown and ends the loop
                        // through the outer catch.
                        if (ex.HResult != -2147217858)
                            throw;
                        Utilities.Logging("Coloumn already exist...");
                    }
                    cmd.Dispose();
                }
                ret = true;
            }
            catch (SqlCeException ex)
            {
                // A column already there is skipped in the loop above; any other SqlCeException
                // is reported and the method returns false.
                ShowErrors(ex, "ModifiedDatabase");
            }
            return ret;
        }

        /// <summary>
        /// Creates the database file and then builds its schema from database.schema in the program
        /// directory. Returns true only if the file was created and every statement ran.
        /// </summary>
        public bool CreateDatabase()
		{
            bool ret = false;
            try
            {
                // The schema is read before the file is created. A missing schema file therefore
                // throws before any database file exists, and that exception is not caught here.
                string filePath = Utilities.GetDir() + "\\database.schema";
                Stream stmSchema = File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                TextReader tReader = new StreamReader(stmSchema);
                String strSchema = tReader.ReadToEnd();
                tReader.Close();
                stmSchema.Close();

                // SqlCeEngine.CreateDatabase fails with a SqlCeException when the file already
                // exists, so this method returns false in that case and runs no schema statements.
                SqlCeEngine engine = new SqlCeEngine(this.filename);
                engine.CreateDatabase();

                cn = new SqlCeConnection(this.filename);
                cn.Open();

                // Splits the script on ';' like ModifiedDatabase, but with no tolerance: the first
                // failing statement stops the loop. The file then keeps the statements already
                // applied, and the method returns false.
                String[] commands = strSchema.Split(';');
                foreach (String strCommand in commands)
                {
                    SqlCeCommand cmd = cn.CreateCommand();
                    cmd.CommandText = strCommand;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                ret = true;
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "CreateDatabase");
            }
            return ret;
		}

		/// <summary>
		/// Opens cn only when it is Closed, so repeated calls are cheap. Returns false after
		/// showing the error if Open fails. Every caller in this class ignores the result and goes
		/// on to use cn.
		/// </summary>
		public bool OpenCn()
		{
            bool ret = false;
            try
            {
                if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                ret = true;
            }
            catch (SqlCeException ex)
            {
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "failed to open connection to db\r\n");
                ShowErrors(ex, "OpenCn");
            }
            return ret;
		}

        /// <summary>
        /// Collects the rows flagged deleted = 1 into items, keyed by itemId. The value is
        /// calendarid for "Calendar" and contactid for "Contact". Returns true if any flagged row
        /// was read.
        /// </summary>
        public bool GetDeletedItems(ref Hashtable items, string tableName)
        {
            bool hadData = false;

            OpenCn();
            try
            {
                // tableName is placed directly into the SQL text, so it must be an existing table
                // name with a deleted column.
                string sqlcmd = "select * from " + tableName + " WHERE deleted = 1";
                string key = "";
                // For any other table name the key stays "". Reading cdr[""] then throws and is
                // swallowed, contactid stays empty, and no row is added, although hadData still
                // becomes true.
                if (tableName == "Calendar")
                {
                    key = "calendarid";
                }
                else if (tableName == "Contact")
                {
                    key = "contactid";
                }

                SqlCeDataReader cdr = ReadData(sqlcmd);
                while (cdr.Read())
                {
                    try
                    {
                        string itemid = "";
                        string contactid = "";
                        try { itemid = cdr["itemId"].ToString(); }
                        catch { }
                        try { contactid = cdr[key].ToString(); }
                        catch { }

                        if (itemid.Length > 0 && contactid.Length > 0)
                        {
                            // Hashtable.Add throws on a duplicate itemId. The surrounding catch
                            // swallows that, so the first row for an itemId wins.
                            items.Add(itemid, contactid);
                        }
                    }
                    catch { }
                    // Set for every row read, even a row that added nothing to items.
                    hadData = true;
                }
                cdr.Close();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "GetDeletedItems");
                throw ex;
            }
            return hadData;
        }

        /// <summary>
        /// First step of the delete sweep: flags every row of the table as deleted. A failure is
        /// shown and swallowed, so the caller gets no signal.
        /// </summary>
        public void MarkAllForDelete(string tableName)
        {
            OpenCn();
            try
            {
                string sqlcmd = "UPDATE " + tableName + " SET deleted = 1";
                SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "MarkAllForDelete");
            }

        }
        
		/// <summary>
		/// Removes every row still flagged deleted = 1 and logs how many went. Errors are shown and
		/// swallowed, not rethrown.
		/// </summary>
		public void DeleteMarkItems(string tableName)
		{
			OpenCn();
			try
            {
				string sqlcmd = 
					"DELETE FROM " + tableName + " WHERE deleted = 1";
				SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
				int rowAffected = cmd.ExecuteNonQuery();
				Utilities.Logging("Delete Mark Items : "+tableName+" = "+rowAffected+" record affected");
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "DeleteMarkItems");
			}
		}
        
        /// <summary>
        /// Closes only an open connection, so calling it twice or before any open does nothing.
        /// </summary>
        public void CloseCn()
        {
            if (cn.State == ConnectionState.Open)
            {
                cn.Close();
            }
        }

		/// <summary>
		/// Runs a query on cn and hands back a live reader; the caller must read it and Close it.
		/// The command is disposed before the reader is returned. Errors are shown and rethrown.
		/// </summary>
		private SqlCeDataReader ReadData(string sqlcmd)
        {
            SqlCeDataReader cdr = null;
			
			try
            {
			    if (cn.State == ConnectionState.Closed)
                {
                    cn.Open();
                }
                SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
				cdr = cmd.ExecuteReader(CommandBehavior.SingleResult);
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "ReadData");
				throw ex;
			}
			return cdr;
		}

		/// <summary>
		/// Looks a call log up by its formatted start date and time. If found, it clears the row's
		/// deleted flag and copies the stored fields into logs. Two logs whose StartDateTime
		/// formats to the same strings match the same row.
		/// </summary>
		public bool IsCallLogExist(ref CallLogs logs)
		{
            OpenCn();

			bool isCallLogExist = false;
			
			try
			{
				// Both date and time come from the same converted StartDateTime, matching the
				// values InsertCallLogs writes into startdate and starttime.
				string sqlcmd = "select * from CallLog where startdate = '"+
					Utilities.FormatDate(Utilities.ConvertCallLogsTime(logs.StartDateTime))+"' and starttime = '"+
					Utilities.FormatTime(Utilities.ConvertCallLogsTime(logs.StartDateTime))+"'";

                SqlCeDataReader cdr = ReadData(sqlcmd);
				if (cdr.Read()) 
                {
                    // Clears the deleted mark before the fields are copied, while this reader is
                    // still open on the same connection.
                    UpdateCallLog(logs, "deleted", 0);

                    // If status cannot be parsed, logs.status keeps its previous value, and that
                    // value drives the archived-date check below.
                    try {logs.status = Convert.ToInt32(cdr["status"].ToString());}
                    catch {}
                    if (logs.status == 2)
                    {
                        // This conversion has no try. A stored archiveddate that
                        // Convert.ToDateTime cannot parse throws past the SqlCeException catch and
                        // out of the method.
                        logs.archivedDate = Convert.ToDateTime(cdr["archiveddate"].ToString());
                    }
                    try { logs.Tags = cdr["tag"].ToString(); }
                    catch { }
                    try { logs.Note = cdr["notes"].ToString(); }
                    catch { }
                    try { logs.localContactId = cdr["tagContact"].ToString(); }
                    catch { }
                    try { logs.groupId = cdr["groupId"].ToString(); }
                    catch { }
                    try { logs.sendId = cdr["sendId"].ToString(); }
                    catch { }
                    try { logs.MCC = cdr["MCC"].ToString(); }
                    catch { }
                    try { logs.MNC = cdr["MNC"].ToString(); }
                    catch { }
                    try { logs.LAC = cdr["LAC"].ToString(); }
                    catch { }
                    try { logs.CellId = cdr["TowerID"].ToString(); }
                    catch { }
                    try { logs.voiceCallRecordingFileName = cdr["recordFileName"].ToString(); }
                    catch { }

					isCallLogExist = true; 
				}
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsCallLogExist");
				throw ex;
			}
			return isCallLogExist;
		}

		/// <summary>
		/// Sets an integer column on the call-log row found by start date and time, and returns
		/// true or throws. column is placed directly into the SQL text.
		/// </summary>
		public bool UpdateCallLog(CallLogs logs, string column, int value)
		{
            OpenCn();

			try
			{
                string strCmd = "UPDATE callLog SET " + column + " = " + value +
                    " where startdate = '" + Utilities.FormatDate(Utilities.ConvertCallLogsTime(logs.StartDateTime)) +
					"' and starttime = '"+ Utilities.FormatTime(Utilities.ConvertCallLogsTime(logs.StartDateTime)) +"'";
                // Status 2 marks an item archived. Example: column "Status" and value 2 give
                // "UPDATE callLog SET Status = 2, archiveddate = '<now>' where ...", with the
                // current local time in yyyy-MM-dd HH:mm:ss. Any other column or value writes only
                // the one column.
                if (column.ToUpper().ToString() == "STATUS" && value == 2)
                {
                    strCmd = "UPDATE callLog SET " + column + " = " + value + ", archiveddate = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                        "' where startdate = '" + Utilities.FormatDate(Utilities.ConvertCallLogsTime(logs.StartDateTime)) +
                        "' and starttime = '" + Utilities.FormatTime(Utilities.ConvertCallLogsTime(logs.StartDateTime)) + "'";
                }
                SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateCallLog 1");
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// String variant: the value goes in as a 1024-character NVarChar parameter, while the row
		/// is still picked by the formatted date and time strings.
		/// </summary>
		public bool UpdateCallLog(CallLogs logs, string column, string value)
		{
            OpenCn();

			try
			{
                string strCmd = "UPDATE callLog SET " + column + " = ? where startdate = '" + Utilities.FormatDate(Utilities.ConvertCallLogsTime(logs.StartDateTime)) +
                    "' and starttime = '" + Utilities.FormatTime(Utilities.ConvertCallLogsTime(logs.StartDateTime)) + "'";
                
                SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter(column, SqlDbType.NVarChar, 1024));
				cmd.Parameters[column].Value = value;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateCallLog 2");
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Adds a new call-log row with status 1 and deleted 0, storing the raw StartDateTime next
		/// to its formatted date and time strings. Returns true or throws.
		/// </summary>
		public bool InsertCallLogs(CallLogs logs)
		{
            OpenCn();

			try
			{
				SqlCeCommand cmd = new SqlCeCommand(
                         "INSERT INTO CallLog(startdate, starttime, status, deleted, startDateTime, MCC, MNC, TowerID, LAC, recordFileName)" +
                         " VALUES(?,?,?,?,?,?,?,?,?,?)", cn);
				// The ? markers are filled in the order the parameters are added, so these Add
				// calls must follow the column list in the INSERT.
				cmd.Parameters.Add(new SqlCeParameter("startdate", SqlDbType.NVarChar, 12));
				cmd.Parameters.Add(new SqlCeParameter("starttime", SqlDbType.NVarChar, 12));
				cmd.Parameters.Add(new SqlCeParameter("status", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("deleted", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("startDateTime", SqlDbType.DateTime));

                cmd.Parameters.Add(new SqlCeParameter("MCC", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("MNC", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("TowerID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("LAC", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("recordFileName", SqlDbType.NVarChar, 255));

				cmd.Parameters["startdate"].Value = Utilities.FormatDate(Utilities.ConvertCallLogsTime(logs.StartDateTime));
				cmd.Parameters["starttime"].Value = Utilities.FormatTime(Utilities.ConvertCallLogsTime(logs.StartDateTime));
				cmd.Parameters["status"].Value = 1;
				cmd.Parameters["deleted"].Value = 0;
				cmd.Parameters["startDateTime"].Value = logs.StartDateTime;

                // Each location string becomes an int, with 0 when it cannot be converted.
                // Example: "310" gives 310; "", "abc" or a value beyond Int32 throws inside the
                // try and leaves 0; null gives 0 directly from Convert.ToInt32.
                int intValue = 0;
                try { intValue = Convert.ToInt32(logs.MCC); }
                catch { }
                cmd.Parameters["MCC"].Value = intValue;
                intValue = 0;
                try { intValue = Convert.ToInt32(logs.MNC); }
                catch { }
                cmd.Parameters["MNC"].Value = intValue;
                intValue = 0;
                try { intValue = Convert.ToInt32(logs.CellId); }
                catch { }
                cmd.Parameters["TowerID"].Value = intValue;
                intValue = 0;
                try { intValue = Convert.ToInt32(logs.LAC); }
                catch { }
                cmd.Parameters["LAC"].Value = intValue;
                cmd.Parameters["recordFileName"].Value = logs.voiceCallRecordingFileName;

                cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "InsertCallLogs");
				throw ex;
			}
            return true;
		}

        /// <summary>
        /// Counts all sms rows. There is no try, so a SqlCeException reaches the caller without
        /// going through ShowErrors.
        /// </summary>
        public int GetMessageRowCount()
        {
            OpenCn();
            int count = 0;
            string sqlCmd = "select count(*) from sms";
            SqlCeCommand cmd = new SqlCeCommand(sqlCmd, cn);
            count = Convert.ToInt32(cmd.ExecuteScalar());
            cmd.Dispose();
            return count;
        }

        /// <summary>
        /// Looks up an SMS by itemId through a parameter, with null sent as "". If found, it clears
        /// the deleted flag and copies the stored status and tag fields into msg.
        /// </summary>
        public bool IsMessageExist(string itemID, ref Messages msg)
        {
            bool isMessageExist = false;
            try
            {
                OpenCn();

                string sqlcmd = "select * from sms where itemId = ?";
                SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.NVarChar, 100));
                cmd.Parameters["itemId"].Value = itemID ?? "";
                SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.SingleResult);
                cmd.Dispose();
                if (cdr.Read())
                {
                    UpdateMessage(itemID, "deleted", 0);
                    // Unlike the other fields, status is read without a try, so a row with an
                    // unparsable status throws out of the method.
                    int status = Convert.ToInt32(cdr["status"].ToString());
                    if (status == 2)
                    {
                        // archiveddate is read only for archived rows (status 2). A value that
                        // fails to convert leaves msg.archivedDate unchanged.
                        try { msg.archivedDate = Convert.ToDateTime(cdr["archiveddate"].ToString()); }
                        catch { }
                    }
                    msg.status = status;
                    try { msg.Tags = cdr["tag"].ToString(); }
                    catch { }
                    try { msg.Notes = cdr["notes"].ToString(); }
                    catch { }
                    try { msg.localContactId = cdr["tagContact"].ToString(); }
                    catch { }
                    try { msg.groupId = cdr["groupId"].ToString(); }
                    catch { }
                    try { msg.sendId = cdr["sendId"].ToString(); }
                    catch { }
                    isMessageExist = true;
                }
                cdr.Close();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "IsMessageExist");
                throw ex;
            }
            return isMessageExist;
        }

        /// <summary>
        /// Appends one Messages per sms row, in ascending itemId order, to msgList without clearing
        /// it first. An unparsable status throws and stops the load part way.
        /// </summary>
        public void LoadMessage(List<Messages> msgList)
        {
            try
            {
                OpenCn();

                string sqlcmd = "select * from sms order by itemId ASC";
                SqlCeDataReader cdr = ReadData(sqlcmd);
                while (cdr.Read())
                {
                    Messages one = new Messages();
                    one.status = Convert.ToInt32(cdr["status"].ToString());
                    try { one.ItemID = cdr["itemId"].ToString(); }
                    catch {}
                    try { one.Tags = cdr["tag"].ToString(); }
                    catch {}
                    try { one.Notes = cdr["notes"].ToString(); }
                    catch {}
                    try { one.localContactId = cdr["tagContact"].ToString(); }
                    catch {}
                    try { one.groupId = cdr["groupId"].ToString(); }
                    catch { }
                    try { one.sendId = cdr["sendId"].ToString(); }
                    catch { }
                    try { one.MCC = cdr["MCC"].ToString(); }
                    catch { }
                    try { one.MNC = cdr["MNC"].ToString(); }
                    catch { }
                    try { one.LAC = cdr["LAC"].ToString(); }
                    catch { }
                    try { one.CellId = cdr["TowerID"].ToString(); }
                    catch { }

                    msgList.Add(one);
                }
                cdr.Close();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "LoadMessage");
                throw ex;
            }
        }

        /// <summary>
        /// Counts rows with status below 2, which includes every row not archived. Returns 0 after
        /// showing the error if the query fails.
        /// </summary>
        public int UnArchivedItemsCount(string tableName)
        {
            int totalUnArchived = 0;
            OpenCn();

			try
			{
				string sqlcmd = "SELECT COUNT (*) FROM " + tableName + " WHERE STATUS < 2";
                SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
                totalUnArchived = (int)cmd.ExecuteScalar();
                cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
                ShowErrors(ex, "UnArchivedItemsCount");
			}
            return totalUnArchived;
        }

		/// <summary>
		/// Integer update of one sms row by itemId. For column STATUS with value 2 it also stamps
		/// archiveddate with the current time. Only the itemId goes in as a parameter; the name
		/// "whereItemId" only has to be unique because binding is by position.
		/// </summary>
		public bool UpdateMessage(string itemID, string column, int value)
		{
			OpenCn();
			
			try
			{
				string strCmd = "UPDATE sms SET "+column+" = "+value+" WHERE itemId = ?";
				if (column.ToUpper().ToString() == "STATUS" && value == 2)
                {
					strCmd = "UPDATE sms SET "+column+" = "+value+", archiveddate = '"+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"' WHERE itemId = ?";
				}
                SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter("whereItemId", SqlDbType.NVarChar, 100));
                cmd.Parameters["whereItemId"].Value = itemID ?? "";
                cmd.ExecuteNonQuery();
                cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
                ShowErrors(ex, "UpdateMessage 1 ");
                throw ex;
			}
            return true;
		}

		/// <summary>
		/// Both the new value and the itemId are parameters. The column parameter is added first
		/// because it fills the first ?.
		/// </summary>
		public bool UpdateMessage(string itemID, string column, string value)
		{
			OpenCn();
			
			try
			{
				string strCmd = "UPDATE sms SET "+column+" = ? WHERE itemId = ?";
                SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter(column, SqlDbType.NVarChar, 1024));
				cmd.Parameters[column].Value = value;
                cmd.Parameters.Add(new SqlCeParameter("whereItemId", SqlDbType.NVarChar, 100));
                cmd.Parameters["whereItemId"].Value = itemID ?? "";
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateMessage 2");
                throw ex;
			}
            return true;
		}

        /// <summary>
        /// Adds an SMS row with status 1 and deleted 0. Unlike InsertCallLogs, the location strings
        /// go into the Int parameters as they are, with no fallback to 0.
        /// </summary>
        public bool InsertMessages(Messages msg)
        {
            OpenCn();
			
			try
			{
				SqlCeCommand cmd = new SqlCeCommand(
					"INSERT INTO SMS( itemId, status, deleted, MCC, MNC, TowerID, LAC) VALUES(?,?,?,?,?,?,?)", cn);
				cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.NVarChar, 100));
				cmd.Parameters.Add(new SqlCeParameter("status", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("deleted", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("MCC", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("MNC", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("TowerID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlCeParameter("LAC", SqlDbType.Int));

				cmd.Parameters["itemId"].Value = msg.ItemID;
				cmd.Parameters["status"].Value = 1;
				cmd.Parameters["deleted"].Value = 0;
                cmd.Parameters["MCC"].Value = msg.MCC;
                cmd.Parameters["MNC"].Value = msg.MNC;
                cmd.Parameters["TowerID"].Value = msg.CellId;
                cmd.Parameters["LAC"].Value = msg.LAC;
                
                cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "InsertMessages");
				throw ex;
			}

           return true;
        }

        /// <summary>
        /// Looks up a contact by itemId. If found, it clears the deleted flag through
        /// UpdateContact, which does nothing while bDontUpdate is set, and copies the stored fields
        /// into appContact. A field that fails to parse keeps appContact's previous value.
        /// </summary>
        public bool IsContactExist(long itemID, ref Contacts appContact)
		{
			bool isContactExist = false;
            OpenCn();

			string sqlcmd = "select * from contact where itemId = "+itemID;

			try
			{
                SqlCeDataReader cdr = ReadData(sqlcmd);
				if(cdr.Read())
				{
                    UpdateContact(itemID, "deleted", 0);

                    try { appContact.status = Convert.ToInt32(cdr["status"].ToString());}
                    catch {}
                    if (appContact.status == 2)
                    {
                        try { appContact.dateArchived = Convert.ToDateTime(cdr["archiveddate"].ToString()); }
                        catch { }
                    }
                    try { appContact.checkSum = Convert.ToInt32(cdr["checksum"].ToString()); }
                    catch {}
                    try { appContact.contactId = Convert.ToInt32(cdr["contactid"].ToString()); }
                    catch {}
                    try { appContact.groupId = cdr["groupId"].ToString(); }
                    catch { }
                    try { appContact.sendId = cdr["sendId"].ToString(); }
                    catch { }
                    isContactExist = true;
				}
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsContactExist");
				throw ex;
			}			
			return isContactExist;
		}

        /// <summary>
        /// Adds a Contacts or Calendar object to list for each row that is not archived (status
        /// &lt; 2). Only these two item types choose a query; any other leaves sqlcmd empty.
        /// </summary>
        public void GetSyncItemsFromDB(Constants.UploadItems itemsType, ref ArrayList list)
        {
            try
            {
                OpenCn();

                string sqlcmd = "";
                if (itemsType == Constants.UploadItems.Contacts)
                {
                    sqlcmd = "select * from contact where status < 2";
                }
                else if (itemsType == Constants.UploadItems.Calendar)
                {
                    sqlcmd = "select * from calendar where status < 2";
                }
                SqlCeDataReader cdr = ReadData(sqlcmd);

                while (cdr.Read())
                {
                    if (itemsType == Constants.UploadItems.Contacts)
                    {
                        Contacts cont = new Contacts();
                        try
                        {
                            // All three conversions and the Add share one try, so a row with any
                            // unparsable or out-of-range value is left out of the list entirely.
                            cont.itemID = Convert.ToInt32(cdr["itemId"].ToString());
                            cont.status = Convert.ToInt32(cdr["status"].ToString());
                            cont.checkSum = Convert.ToInt32(cdr["checksum"].ToString());
                            list.Add(cont);
                        }
                        catch { }
                    }
                    else if (itemsType == Constants.UploadItems.Calendar)
                    {
                        Calendar cal = new Calendar();
                        try
                        {
                            cal.itemID = Convert.ToInt32(cdr["itemId"].ToString());
                            cal.status = Convert.ToInt32(cdr["status"].ToString());
                            cal.checkSum = Convert.ToInt32(cdr["checksum"].ToString());
                            list.Add(cal);
                        }
                        catch { }
                    }
                }
                cdr.Close();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "GetSyncItemsFromDB");
                throw ex;
            }
        }

        /// <summary>
        /// Existence check only: unlike the overload that takes a Contacts object, it leaves the
        /// deleted flag and the row unchanged.
        /// </summary>
        public bool IsContactExist(long itemID)
		{
            OpenCn();
			bool isContactExist = false;
			try
			{
				string sqlcmd = "select status from contact where itemId = "+itemID;
                SqlCeDataReader cdr = ReadData(sqlcmd);
				if(cdr.Read())
				{
					isContactExist = true;
				}				
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error during read contacts items\r\n");
				ShowErrors(ex, "IsContactExist");
                throw ex;
			}			
			return isContactExist;
		}
		
		/// <summary>
		/// Finds a contact by its contactid and returns its itemId and checksum through ref. A
		/// value that fails to parse leaves the caller's variable unchanged. Only the first
		/// matching row is read.
		/// </summary>
		public bool IsContactIDExist(long contactId, ref long itemId, ref int checksum)
		{
            OpenCn();
			bool isContactExist = false;

			try
			{
				string sqlcmd = "select itemId, checksum from contact where contactid = "+contactId;
                SqlCeDataReader cdr = ReadData(sqlcmd);
				if(cdr.Read())
				{
                    try { itemId = Convert.ToInt32(cdr["itemId"].ToString());}
                    catch {}
                    try { checksum = Convert.ToInt32(cdr["checksum"].ToString());}
                    catch {}
                    isContactExist = true;
				}				
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsContactIDExist");
				throw ex;
			}			
			return isContactExist;
		}		

		/// <summary>
		/// Skipped with a true result while bDontUpdate is set. Otherwise it writes an integer
		/// column of the contact row by itemId, also stamping archiveddate when the column is
		/// STATUS and the value is 2.
		/// </summary>
		public bool UpdateContact(long itemID, string column, int value)
		{
            if (_bDontUpdate)
            {
                return true;
            }
			OpenCn();

			try
			{
				string strCmd = "UPDATE contact SET "+column+" = "+value+" WHERE itemId = "+itemID;
				if (column.ToUpper().ToString() == "STATUS" && value == 2)
                {
					strCmd = "UPDATE contact SET "+column+" = "+value+", archiveddate = '"+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"' WHERE itemId = '"+itemID+"'";
				}
				
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateContact 1");
                throw ex;
            }

			return true;
		}
		
		/// <summary>
		/// Writes a string column through a 1024-character parameter. It is skipped entirely while
		/// bDontUpdate is set.
		/// </summary>
		public bool UpdateContact(long itemID, string column, string value)
		{
            if (_bDontUpdate)
            {
                return true;
            }
			OpenCn();

			try
			{
				string strCmd = "UPDATE contact SET "+column+" = ? WHERE itemId = "+itemID;
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.Parameters.Add(new SqlCeParameter(column, SqlDbType.NVarChar, 1024));
				cmd.Parameters[column].Value = value;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
			{
				ShowErrors(ex, "UpdateContact");
				throw ex;
			}

			return true;
		}

        /// <summary>
        /// Removes one contact row outright, bypassing the deleted-flag sweep. It does nothing
        /// while bDontUpdate is set.
        /// </summary>
        public bool DeleteContact(long itemID)
        {
            if (_bDontUpdate)
            {
                return true;
            }
			OpenCn();

			try
			{
				string strCmd = "DELETE FROM contact WHERE itemId = "+itemID;
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
			{
				ShowErrors(ex, "DeleteContact");
				throw ex;
			}

			return true;
		}

        /// <summary>
        /// Adds a contact with status 1 and deleted 0. contactid and checksum start at 0 until
        /// UpdateContact sets them. itemId is bound as Float.
        /// </summary>
        public bool InsertContacts(long itemID)
        {
            OpenCn();

			try
			{
				SqlCeCommand cmd = new SqlCeCommand(
					"INSERT INTO Contact( itemId, status, deleted, contactid, checksum) VALUES(?,?,?,?,?)", cn);
				cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.Float));
				cmd.Parameters.Add(new SqlCeParameter("status", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("deleted", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("contactid", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("checksum", SqlDbType.Int));

				cmd.Parameters["itemId"].Value = itemID;
				cmd.Parameters["status"].Value = 1;
				cmd.Parameters["deleted"].Value = 0;
				cmd.Parameters["contactid"].Value = 0;
				cmd.Parameters["checksum"].Value = 0;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "InsertContacts");
				throw ex;
			}
			return true;
		}

        /// <summary>
        /// Calendar counterpart of IsContactExist. It clears the deleted flag through
        /// UpdateCalendar, which ignores bDontUpdate, and then copies the stored fields into
        /// calObject.
        /// </summary>
        public bool IsCalendarExist(long itemID, ref Calendar calObject)
        {
            bool isCalendarExist = false;
			
			OpenCn();
			
			try
			{
				string sqlcmd = "select * from Calendar where itemId = "+itemID+"";				
				SqlCeDataReader cdr = ReadData(sqlcmd);
				if(cdr.Read())
				{
					// A SqlCeException while updating or copying is shown but not rethrown, so the
					// item is still reported as existing with whatever fields were copied.
					try
					{
                        UpdateCalendar(itemID, "deleted", 0);

                        try { calObject.status = Convert.ToInt32(cdr["status"].ToString());}
                        catch {}
                        if (calObject.status == 2)
                        {
                            try { calObject.archivedDate = Convert.ToDateTime(cdr["archiveddate"].ToString()); }
                            catch { }
                        }
                        try { calObject.checkSum = Convert.ToInt32(cdr["checksum"].ToString());}
                        catch {}
                        try { calObject.calendarID = Convert.ToInt32(cdr["calendarid"].ToString());}
                        catch {}
                        try { calObject.localContactId = cdr["tagContact"].ToString(); }
                        catch { }
                        try { calObject.groupId = cdr["groupId"].ToString(); }
                        catch { }
                        try { calObject.sendId = cdr["sendId"].ToString(); }
                        catch { }
					}
					catch(SqlCeException ex)
                    {
						ShowErrors(ex, "IsCalendarExist 1");
					}					
					isCalendarExist = true; 
				}
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsCalendarExist 2");
				throw ex;
			}
			return isCalendarExist;
        }

        /// <summary>
        /// Checks existence by itemId without changing the row. Overload choice matters: a long
        /// argument such as 5L selects this method, while a plain int 5 selects the calendarid
        /// overload below.
        /// </summary>
        public bool IsCalendarExist(long itemID)
        {
            bool isCalendarExist = false;
			
			OpenCn();
			
			try
			{
				string sqlcmd = "select status from Calendar where itemId = "+itemID+"";				
				SqlCeDataReader cdr = ReadData(sqlcmd);
				if(cdr.Read())
				{
					isCalendarExist = true; 
				}
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsCalendarExist 3");
				throw ex;
			}
			return isCalendarExist;
        }

        /// <summary>
        /// Matches on calendarid, not itemId, and is chosen whenever the argument's static type is
        /// int.
        /// </summary>
        public bool IsCalendarExist(int CalendarId)
        {
            bool isCalendarExist = false;
			
			OpenCn();
			
			try
			{
				string sqlcmd = "select * from Calendar where calendarid = "+CalendarId;				
				SqlCeDataReader cdr = ReadData(sqlcmd);

				if(cdr.Read())
				{
					isCalendarExist = true; 
				}
				cdr.Close();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "IsCalendarExist4");
				throw ex;
			}
			return isCalendarExist;
        }

        /// <summary>
        /// Integer update of a calendar row by itemId, stamping archiveddate for STATUS 2. Unlike
        /// UpdateContact it runs even when bDontUpdate is set.
        /// </summary>
        public bool UpdateCalendar(long itemID, string column, int value)
        {
			OpenCn();

			try
			{
				string strCmd = "UPDATE Calendar SET "+column+" = "+value+" WHERE itemId = "+itemID;
				if (column.ToUpper().ToString() == "STATUS" && value == 2)  //2 == archive
                {
					strCmd = "UPDATE Calendar SET "+column+" = "+value+", archiveddate = '"+System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"' WHERE itemId = '"+itemID+"'";
				}
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateCalendar");
				throw ex;
			}
			return true;
        }
		
		/// <summary>
		/// String update of a calendar row through a 1024-character parameter. It does not check
		/// bDontUpdate.
		/// </summary>
		public bool UpdateCalendar(long itemID, string column, string value)
		{
			OpenCn();
			
			try
			{
				string strCmd = "UPDATE Calendar SET "+column+" = ? WHERE itemId = "+itemID;
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.Parameters.Add(new SqlCeParameter(column, SqlDbType.NVarChar, 1024));
				cmd.Parameters[column].Value = value;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateCalendar1");
				throw ex;
			}
			return true;
		}

        /// <summary>
        /// Adds a calendar row with status 1, deleted 0 and calendarid and checksum set to 0. The
        /// extra open check below only repeats what OpenCn already did.
        /// </summary>
        public bool InsertCalendar(long itemID)
        {
            OpenCn();

			try
			{
				if (cn.State != ConnectionState.Open)
				{
					cn.Open();
				}
				SqlCeCommand cmd = new SqlCeCommand(
					"INSERT INTO Calendar( itemId, status, deleted, calendarid, checksum) VALUES(?,?,?,?,?)", cn);
				cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.Float));
				cmd.Parameters.Add(new SqlCeParameter("status", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("deleted", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("calendarid", SqlDbType.Int));
				cmd.Parameters.Add(new SqlCeParameter("checksum", SqlDbType.Int));

				cmd.Parameters["itemId"].Value = itemID;
				cmd.Parameters["status"].Value = 1;
				cmd.Parameters["deleted"].Value = 0;
				cmd.Parameters["calendarid"].Value = 0;
				cmd.Parameters["checksum"].Value = 0;

                cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "InsertCalendar");
				throw ex;
			}
			return true;
        }

        /// <summary>
        /// Removes one calendar row outright. It does nothing while bDontUpdate is set.
        /// </summary>
        public bool DeleteCalendar(long itemID)
        {
            if (_bDontUpdate)
            {
                return true;
            }
			OpenCn();

			try
			{
				string strCmd = "DELETE FROM Calendar WHERE itemId = "+itemID;
				SqlCeCommand cmd = new SqlCeCommand(strCmd, cn);
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
			{
				ShowErrors(ex, "DeleteCalendar");
				throw ex;
			}

			return true;
		}

        /// <summary>
        /// Strips single quotes, so "a'b.jpg" becomes "ab.jpg". InsertBinary and both lookups use
        /// it, so stored and searched paths stay comparable. The path must not be null.
        /// </summary>
        private string FormattedPath(string path){
            return path.Replace("'","");
        }

        /// <summary>
        /// Finds a gallery row by stripped path and exact size. If found, it clears the deleted
        /// flag and copies status and tag fields into bin. The nested UpdateBinary call takes the
        /// same lock again, which Monitor allows on the same thread.
        /// </summary>
        public bool IsBinaryExist(ref Gallery bin)
		{
            lock (this)
            {
                bool isBinaryExist = false;

                OpenCn();

                try
                {
                    String Path = FormattedPath(bin.fullPath);
                    // size is written into the SQL text while the path goes in as a parameter, so
                    // a match needs both the same size and the same stripped path.
                    string sqlcmd = "select * from Gallery where path = ? and size = " + bin.size;
                    SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
                    cmd.Parameters.Add(new SqlCeParameter("wherePath", SqlDbType.NVarChar, 1024));
                    cmd.Parameters["wherePath"].Value = Path ?? "";
                    SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.SingleResult);
                    cmd.Dispose();
                    if (cdr.Read())
                    {

                        UpdateBinary(bin, "deleted", 0);

                        try { bin.status = Convert.ToInt32(cdr["status"].ToString()); }
                        catch { }
                        try { bin.Tags = cdr["tag"].ToString(); }
                        catch { }
                        try { bin.Notes = cdr["notes"].ToString(); }
                        catch { }
                        try { bin.localContactId = cdr["tagContact"].ToString(); }
                        catch { }
                        try { bin.groupId = cdr["groupId"].ToString(); }
                        catch { }
                        try { bin.sendId = cdr["sendId"].ToString(); }
                        catch { }

                        isBinaryExist = true;
                    }
                    cdr.Close();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "IsBinaryExist");
                    throw ex;
                }
                return isBinaryExist;
            }
		}
        
		/// <summary>
		/// Integer update of a gallery row by path and size under the instance lock, stamping
		/// archiveddate for STATUS 2.
		/// </summary>
		public bool UpdateBinary(Gallery bin, string column, int value)
		{
            lock (this)
            {
                OpenCn();

                string strCmd = "";
                try
                {
                    String Path = FormattedPath(bin.fullPath);

                    strCmd = "UPDATE Gallery SET " + column + " = " + value + " where path = ? and size = " + bin.size;
                    if (column.ToUpper().ToString() == "STATUS" && value == 2)
                    {
                        strCmd = "UPDATE Gallery SET " + column + " = " + value + ", archiveddate = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where path = ? and size = " + bin.size;
                    }
                    SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                    cmd.Parameters.Add(new SqlCeParameter("wherePath", SqlDbType.NVarChar, 1024));
                    cmd.Parameters["wherePath"].Value = Path ?? "";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "UpdateBinary");
                    throw ex;
                }
                return true;
            }
		}

		/// <summary>
		/// String update of a gallery row. Unlike the integer overload, it takes no lock.
		/// </summary>
		public bool UpdateBinary(Gallery bin, string column, string value)
		{
			OpenCn();
			
			try
			{
                String Path = FormattedPath(bin.fullPath); 
				string strCmd = "UPDATE Gallery SET "+column+" = ? where path = ? and size = "+ bin.size;
				SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
				cmd.Parameters.Add(new SqlCeParameter(column, SqlDbType.NVarChar, 1024));
				cmd.Parameters[column].Value = value;
				cmd.Parameters.Add(new SqlCeParameter("wherePath", SqlDbType.NVarChar, 1024));
				cmd.Parameters["wherePath"].Value = Path ?? "";
				cmd.ExecuteNonQuery();
				cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateBinary");
				throw ex;
			}
            return true;
		}

		/// <summary>
		/// Adds a gallery row with the stripped path, the MIME type, status 1 and deleted 0. size
		/// is bound as Float.
		/// </summary>
		public bool InsertBinary(Gallery binary)
		{
            lock (this)
            {
                OpenCn();

                try
                {
                    SqlCeCommand cmd = new SqlCeCommand(
                        "INSERT INTO Gallery( path, type, status, deleted, size, CreatedDate)" +
                        " VALUES(?,?,?,?,?,?)", cn);
                    cmd.Parameters.Add(new SqlCeParameter("path", SqlDbType.NVarChar, 1024));
                    cmd.Parameters.Add(new SqlCeParameter("type", SqlDbType.NVarChar, 10));
                    cmd.Parameters.Add(new SqlCeParameter("status", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlCeParameter("deleted", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlCeParameter("size", SqlDbType.Float));
                    cmd.Parameters.Add(new SqlCeParameter("CreatedDate", SqlDbType.DateTime));

                    String Path = FormattedPath(binary.fullPath);
                    cmd.Parameters["path"].Value = Path;
                    cmd.Parameters["type"].Value = binary.mimeType;
                    cmd.Parameters["status"].Value = 1;
                    cmd.Parameters["deleted"].Value = 0;
                    cmd.Parameters["size"].Value = binary.size;
                    cmd.Parameters["CreatedDate"].Value = binary.CreatedDate;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "InsertBinary");
                    throw ex;
                }

                return true;
            }
        }

        /// <summary>
        /// Sets one column on every UserProfile row. strValue goes into the SQL text unquoted, so a
        /// string value must arrive already quoted, for example "'abc'", while a number can be
        /// passed as "5".
        /// </summary>
        public bool UpdateUser(string column, string strValue)
        {
            lock (this)
            {
                OpenCn();

                string strCmd = "";
                try
                {
                    strCmd = "UPDATE UserProfile SET " + column + " = " + strValue;
                    SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "UpdateUser");
                    throw ex;
                }
                return true;
            }
        }

        /// <summary>
        /// Empties UserProfile.
        /// </summary>
        public bool ResetUserProfile()
        {
            lock (this)
            {
                OpenCn();

                string strCmd = "";
                try
                {
                    strCmd = "DELETE FROM UserProfile";
                    SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "ResetUserProfile");
                    throw ex;
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps a single profile row: the table is emptied first and one row is added. If the
        /// insert fails after the reset, the table is left empty.
        /// </summary>
        public bool InsertUser(string userName, string userPass)
        {
            lock (this)
            {
                OpenCn();

                try
                {
                    ResetUserProfile();
                    SqlCeCommand cmd = new SqlCeCommand(
                    "INSERT INTO UserProfile( userName, userPass) VALUES(?,?)", cn);
                    cmd.Parameters.Add(new SqlCeParameter("userName", SqlDbType.NVarChar, 1024));
                    cmd.Parameters.Add(new SqlCeParameter("userPass", SqlDbType.NVarChar, 1024));

                    cmd.Parameters["userName"].Value = userName;
                    cmd.Parameters["userPass"].Value = userPass;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, "Error during insert user info\r\n");
                    ShowErrors(ex, "InsertUser");
                    throw ex;
                }

                return true;
            }
		}

        /// <summary>
        /// Appends a version/release pair, each limited to 8 characters. Earlier rows are not
        /// removed, so repeated calls add more rows.
        /// </summary>
        public bool InsertDBVersion(string versionNo, string releaseNo)
        {
            lock (this)
            {
                OpenCn();

                try
                {
                    SqlCeCommand cmd = new SqlCeCommand(
                            "INSERT INTO privodexDBVer( version, release) VALUES(?,?)", cn);
                    cmd.Parameters.Add(new SqlCeParameter("version", SqlDbType.NVarChar, 8));
                    cmd.Parameters.Add(new SqlCeParameter("release", SqlDbType.NVarChar, 8));

                    cmd.Parameters["version"].Value = versionNo;
                    cmd.Parameters["release"].Value = releaseNo;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "InsertDBVersion");
                    throw ex;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the name and password from the first UserProfile row through ref. If the table
        /// is empty, both strings keep their values and the result is false.
        /// </summary>
        public bool IsUserExist(ref string userName, ref string userPass)
        {
            lock (this)
            {
                bool isUserExist = false;

                OpenCn();

                try
                {
                    string sqlcmd = "select * from UserProfile";
                    SqlCeDataReader cdr = ReadData(sqlcmd);
                    if (cdr.Read())
                    {
                        userName = cdr["userName"].ToString();
                        userPass = cdr["userPass"].ToString();

                        isUserExist = true;
                    }
                    cdr.Close();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "IsUserExist");
                    throw ex;
                }
                return isUserExist;
            }
		}

        /// <summary>
        /// Upsert on SMSCOUNTER keyed by counter, parentFolder and childFolder. It first tries to
        /// set itemId on a matching row and inserts a new row only when no row was updated.
        /// </summary>
        public bool UpdateSMSCounter(string msgId, int counter, string parentFolder, string childFolder)
        {
            OpenCn();
			
			try
			{
                // Dots are removed before both the update and the insert, so "Inbox.Sub" is stored
                // as "InboxSub". parentFolder must not be null.
                parentFolder = parentFolder.Replace(".", "");
                
				string strCmd = "UPDATE SMSCOUNTER SET itemId = ? where counter = "+ counter + " and parentFolder = ? and childFolder = ?";

                SqlCeCommand cmd = new SqlCeCommand(strCmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.NVarChar, 1024));
                cmd.Parameters["itemId"].Value = msgId;
                cmd.Parameters.Add(new SqlCeParameter("parentFolder", SqlDbType.NVarChar, 50));
                cmd.Parameters["parentFolder"].Value = parentFolder;
                cmd.Parameters.Add(new SqlCeParameter("childFolder", SqlDbType.NVarChar, 50));
                cmd.Parameters["childFolder"].Value = childFolder ?? "";
                int rowAffect = cmd.ExecuteNonQuery();
                if (rowAffect == 0)
                {
                    // Receives the dot-stripped parentFolder but the original childFolder, while
                    // the update above used "" in place of a null childFolder.
                    InsertSMSCounter(msgId, counter, parentFolder, childFolder);
                }
                cmd.Dispose();
			}
			catch(SqlCeException ex)
            {
				ShowErrors(ex, "UpdateSMSCounter");
				throw ex;
			}
			return true;
        }

        /// <summary>
        /// Adds an SMSCOUNTER row exactly as given, taking the same instance lock as the other
        /// locked writers.
        /// </summary>
        public bool InsertSMSCounter(string msgId, int counter, string parentFolder, string childFolder)
        {
            lock (this)
            {
                try
                {
                    OpenCn();

                    SqlCeCommand cmd = new SqlCeCommand(
                        "INSERT INTO SMSCOUNTER( itemId, counter, parentFolder, childFolder) VALUES(?,?,?,?)", cn);

                    cmd.Parameters.Add(new SqlCeParameter("itemId", SqlDbType.NVarChar, 100));
                    cmd.Parameters.Add(new SqlCeParameter("counter", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlCeParameter("parentFolder", SqlDbType.NVarChar, 50));
                    cmd.Parameters.Add(new SqlCeParameter("childFolder", SqlDbType.NVarChar, 50));

                    cmd.Parameters["itemId"].Value = msgId;
                    cmd.Parameters["counter"].Value = counter;
                    cmd.Parameters["parentFolder"].Value = parentFolder;
                    cmd.Parameters["childFolder"].Value = childFolder;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                catch (SqlCeException ex)
                {
                    ShowErrors(ex, "InsertSMSCounter");
                    throw ex;
                }

                return true;
            }
        }

        /// <summary>
        /// Fills smsCounter with itemId to counter for rows in the given folders. The folder values
        /// are compared as given and are not dot-stripped here, so callers must pass the form
        /// UpdateSMSCounter stored.
        /// </summary>
        public bool GetSMSCounter(ref Hashtable smsCounter, string parentFolder, string childFolder)
        {
            bool hadData = false;

            try
            {
                OpenCn();
                string sqlcmd = "SELECT * FROM SMSCOUNTER  where parentFolder = ? and childFolder = ?";
                SqlCeCommand cmd = new SqlCeCommand(sqlcmd, this.cn);
                cmd.Parameters.Add(new SqlCeParameter("parentFolder", SqlDbType.NVarChar, 50));
                cmd.Parameters["parentFolder"].Value = parentFolder ?? "";
                cmd.Parameters.Add(new SqlCeParameter("childFolder", SqlDbType.NVarChar, 50));
                cmd.Parameters["childFolder"].Value = childFolder ?? "";
                SqlCeDataReader cdr = cmd.ExecuteReader(CommandBehavior.SingleResult);
                cmd.Dispose();

                while (cdr.Read())
                {
                    try
                    {
                        string itemid = "";
                        int counter = 0;
                        try { itemid = cdr["itemId"].ToString(); }
                        catch { }
                        // A counter that does not parse stays 0, and the row is still added if it
                        // has an itemId.
                        try { counter = Convert.ToInt32(cdr["counter"].ToString()); }
                        catch { }

                        if (itemid.Length > 0)
                        {
                            // A duplicate itemId makes Add throw, which the catch swallows, so the
                            // first row's counter is kept.
                            smsCounter.Add(itemid, counter);
                        }
                    }
                    catch { }
                    hadData = true;
                }
                cdr.Close();
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex, "GetSMSCounter");
                throw ex;
            }
            return hadData;
        }

		/// <summary>
		/// Builds a readable report of a SqlCeException and shows it as a critical error once for
		/// each entry in e.Errors. If the collection is empty, nothing is shown.
		/// </summary>
		private void ShowErrors(SqlCeException e, string func)
        {
			SqlCeErrorCollection errorCollection = e.Errors;
			StringBuilder bld = new StringBuilder();
			Exception inner = e.InnerException;
			// The method name and inner exception go in before the loop. Because the builder is
			// cleared after each error, they appear only in the first error's message.
			bld.Append("\r\nMethod : " + func);

			if (null != inner) 
            {
				bld.Append("\r\nInner Exception: " + inner.ToString());
			}
			foreach (SqlCeError err in errorCollection) 
            {
				// Error information specific to the current SQL CE client component
				bld.Append("\r\nError Code: " + err.HResult.ToString("X"));
				bld.Append("\r\nMessage   : " + err.Message);
				bld.Append("\r\nMinor Err.: " + err.NativeError);
				bld.Append("\r\nSource    : " + err.Source);

				foreach (int numPar in err.NumericErrorParameters) 
                {
					// Zero numeric parameters and empty string parameters are left out of the
					// report.
					if (0 != numPar) 
                    {
						bld.Append("\r\n Num. Par. : " + numPar);
					}
				}

				foreach (string errPar in err.ErrorParameters) 
                {
					if (String.Empty != errPar) 
                    {
						bld.Append("\r\n Err. Par. : " + errPar);
					}
				}

                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, bld.ToString());
				bld.Remove(0, bld.Length);
			}
		}
    }
}
