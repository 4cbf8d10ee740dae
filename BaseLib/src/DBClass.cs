/*
 * Keeps each user's transfer history and running totals in a SQLite file under the roaming
 * application data folder. It uses two tables: history, with one row per upload, download or
 * delete, and statistics, with one row per name holding a count and byte total for each action
 * plus a creation time. Check must run before the tables are used on a new machine; AddUser,
 * EditUser, GetUsers and GetDefaultUsername call it themselves, the other methods do not. Each
 * method opens its own connection, runs parameterised SQL and closes it, so calls share no
 * connection state. Times are stored as Windows file-time numbers and sizes as byte counts, and
 * GetSize and GetDate turn them into display text.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;

namespace BaseLib
{
    public class DBClass
    {
        /// <summary>
        /// Full path of the database file, fixed in the constructor; Check derives the folder to
        /// create from the part before the last backslash.
        /// </summary>
        private readonly string historyPath = string.Empty;
        public DBClass()
        {
            // GetFolderPath returns the folder without a trailing separator, so the literal starts
            // with a backslash; every method connects to this one file.
            this.historyPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Genie9\CloudTurtle\history.db3";
        }
        /// <summary>
        /// Removes every history row for the name but leaves its statistics totals unchanged, so
        /// the stored counts can then exceed the rows GetHistory returns.
        /// </summary>
        public void ClearHistory(string displayName)
        {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            SQLiteCommand cmd = new SQLiteCommand("delete from history where name = @name;", cnn);
            cmd.Parameters.AddWithValue("@name", displayName);
            cmd.CommandType = CommandType.Text;
            cnn.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// Deletes and re-inserts in one command, so the name ends with a single all-zero
        /// statistics row stamped with the current time even if it had none before;
        /// ClearStatistics, by contrast, leaves no row at all.
        /// </summary>
        public void ResetStatistics(string displayName)
        {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            SQLiteCommand cmd = new SQLiteCommand("delete from statistics where name = @name;insert into statistics values(@name,0,0,0,0,0,0,@date);", cnn);
            cmd.Parameters.AddWithValue("@name", displayName);
            // The date is stored as file-time text, which GetStatistics later parses back with
            // long.Parse and DateTime.FromFileTime.
            cmd.Parameters.AddWithValue("@date", DateTime.Now.ToFileTime().ToString());
            cmd.CommandType = CommandType.Text;
            cnn.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// After this the name has no statistics row, so GetStatistics returns its all-null array
        /// and UpdateHistory cannot read counters for it until AddUser or ResetStatistics adds a
        /// row.
        /// </summary>
        public void ClearStatistics(string displayName)
        {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            SQLiteCommand cmd = new SQLiteCommand("delete from statistics where name = @name;", cnn);
            cmd.Parameters.AddWithValue("@name", displayName);
            cmd.CommandType = CommandType.Text;
            cnn.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// Builds one display row per history entry in this order: action icon, action, source,
        /// target, size text from GetSize, local date-time text from GetDate, and the raw byte
        /// count. Column indexes follow the history schema created in Check: 1 action, 2 _from, 3
        /// _to, 4 size, 5 date.
        /// </summary>
        public List<object[]> GetHistory(string displayName)
        {
            List<object[]> history = new List<object[]>();
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            SQLiteCommand cmd = new SQLiteCommand("select * from history where name = @name;", cnn);
            cmd.Parameters.AddWithValue("@name", displayName);
            cmd.CommandType = CommandType.Text;
            SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd);
            DataSet dasHistories = new DataSet();
            adp.Fill(dasHistories, "history");
            // img is not reset for each row, so an action other than the three known names reuses
            // the previous row's icon, or the upload icon on the first row.
            Image img = global::BaseLib.BaseLabels.upload;
            List<Image> images = new List<Image>();
            images.Add(global::BaseLib.BaseLabels.upload);
            images.Add(global::BaseLib.BaseLabels.download);
            images.Add(global::BaseLib.BaseLabels.delete);
            for (int i = 0; i < dasHistories.Tables["history"].Rows.Count; i++)
            {
                switch (dasHistories.Tables["history"].Rows[i][1].ToString())
                {
                    case "Upload":
                        img = images[0];
                        break;
                    case "Download":
                        img = images[1];
                        break;
                    case "Delete":
                        img = images[2];
                        break;
                }
                history.Add(new object[]{
                     img,
                     dasHistories.Tables["history"].Rows[i][1],
                     dasHistories.Tables["history"].Rows[i][2],
                     dasHistories.Tables["history"].Rows[i][3],
                     GetSize(long.Parse(dasHistories.Tables["history"].Rows[i][4].ToString())),
                     GetDate(dasHistories.Tables["history"].Rows[i][5].ToString()),
                     long.Parse(dasHistories.Tables["history"].Rows[i][4].ToString())
                });
            }
            return history;
        }
        /// <summary>
        /// Returns nine strings: 0, 2 and 4 hold the upload, download and delete counts; 1, 3 and 5
        /// hold the matching sizes as GetSize text; 6 and 7 hold the creation date and time; 8
        /// holds the name. If the name has no row, Rows[0] throws and the catch returns the array
        /// with all nine entries null, because nothing is stored until every value has parsed.
        /// </summary>
        public string[] GetStatistics(string displayName)
        {
            string[] stats = new string[9];
            try
            {
                long[] tmp_stat = new long[6];
                int j;
                for (j = 0; j < 6; j++)
                {
                    tmp_stat[j] = 0;
                }
                DateTime date = new DateTime();
                SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
                SQLiteCommand cmd = new SQLiteCommand("select * from statistics where name = @name;", cnn);
                cmd.Parameters.AddWithValue("@name", displayName);
                cmd.CommandType = CommandType.Text;
                SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd);
                DataSet dasStats = new DataSet();
                adp.Fill(dasStats, "statistics");
                for (int i = 0; i < 6; i++)
                {
                    // Row column i + 1 reads the statistics columns Upload_Count through
                    // Delete_Size in schema order, skipping column 0, the name.
                    tmp_stat[i] = long.Parse(dasStats.Tables["statistics"].Rows[0][i + 1].ToString());
                }

                date = DateTime.FromFileTime(long.Parse(dasStats.Tables["statistics"].Rows[0][7].ToString()));

                for (int i = 0; i < 6; i++)
                {
                    // Odd positions are the size columns, so i = 1 with 2048 stored gives "2 KB";
                    // even positions are plain counts.
                    if ((i % 2) == 1)
                    {
                        stats[i] = GetSize(tmp_stat[i]);
                    }
                    else
                    {
                        stats[i] = tmp_stat[i].ToString();
                    }
                }
                stats[6] = date.ToShortDateString();
                stats[7] = date.ToShortTimeString();
                stats[8] = displayName;

                return stats;
            }
            catch
            {
                return stats;
            }
        }
        /// <summary>
        /// Divides by 1024 until the value drops under 1024 or reaches TB, then truncates to two
        /// decimals by scaling by 100, cutting to long and dividing back. For example, 1000000
        /// bytes becomes 976.5625 KB, then 97656 / 100 gives "976.56 KB"; 500 gives "500 Byte".
        /// Values of 1024 TB and above stay in TB.
        /// </summary>
        private string GetSize(long fileSize)
        {
            float f = fileSize;
            string sizeType = " Byte";
            if (f >= 1024)
            {
                f /= 1024;
                sizeType = " KB";
            }
            else
            {
                return ((long)(f * 100) / 100f).ToString() + sizeType;
            }
            if (f >= 1024)
            {
                f /= 1024;
                sizeType = " MB";
            }
            else
            {
                return ((long)(f * 100) / 100f).ToString() + sizeType;
            }
            if (f >= 1024)
            {
                f /= 1024;
                sizeType = " GB";
            }
            else
            {
                return ((long)(f * 100) / 100f).ToString() + sizeType;
            }
            if (f >= 1024)
            {
                f /= 1024;
                sizeType = " TB";
            }
            return ((long)(f * 100) / 100f).ToString() + sizeType;
        }
        /// <summary>
        /// Stored dates are file-time numbers held as text; FromFileTime converts them to local
        /// time before formatting.
        /// </summary>
        private string GetDate(string fullDate)
        {
            return DateTime.FromFileTime(long.Parse(fullDate)).ToString();
        }
        /// <summary>
        /// Uses the same conversion as GetDate but keeps only the short time.
        /// </summary>
        private string GetTime(string fullDate)
        {
            return DateTime.FromFileTime(long.Parse(fullDate)).ToShortTimeString();
        }
        /// <summary>
        /// Records one action and adds it to that action's totals. action is pasted into column
        /// names, so only Upload, Download or Delete match the statistics columns made by Check.
        /// Both counters are read first, then one command inserts the history row and writes count
        /// + 1 and old size + size; for example, Upload_Count 4 and Upload_Size 1000 with size 500
        /// become 5 and 1500.
        /// </summary>
        public void UpdateHistory(string displayName, string action, string from, string to, long size)
        {
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            try
            {
                int count = 0;
                long length = 0;
                SQLiteCommand cmd = new SQLiteCommand(String.Format("select {0}_Count from statistics where name = @name;", action), cnn);
                cmd.Parameters.AddWithValue("@name", displayName);
                cmd.CommandType = CommandType.Text;
                SQLiteCommand cmd1 = new SQLiteCommand(String.Format("select {0}_Size from statistics where name =@name;", action), cnn);
                cmd1.Parameters.AddWithValue("@name", displayName);
                cmd1.CommandType = CommandType.Text;
                cnn.Open();
                // If the name has no statistics row, ExecuteScalar yields null, the ToString call
                // throws, and the catch ends the method with nothing written.
                length = long.Parse(cmd1.ExecuteScalar().ToString()) + size;
                count = int.Parse(cmd.ExecuteScalar().ToString()) + 1;
                cnn.Close();
                // A null target is stored as an empty string, so GetHistory always reads text from
                // the _to column.
                if (to == null)
                {
                    to = "";
                }
                // The insert and the update travel in one command on the second open of the
                // connection.
                SQLiteCommand cmd2 = new SQLiteCommand(String.Format("insert into history values(@name,@action,@from,@to,@size,@date);update statistics set {0}_Count = @count,{0}_Size = @length where name = @name;", action), cnn);
                cmd2.Parameters.AddWithValue("@name", displayName);
                cmd2.Parameters.AddWithValue("@action", action);
                cmd2.Parameters.AddWithValue("@from", from);
                cmd2.Parameters.AddWithValue("@to", to);
                cmd2.Parameters.AddWithValue("@size", size);
                cmd2.Parameters.AddWithValue("@date", DateTime.Now.ToFileTime());
                cmd2.Parameters.AddWithValue("@count", count);
                cmd2.Parameters.AddWithValue("@length", length);
                cmd2.CommandType = CommandType.Text;
                cnn.Open();
                cmd2.ExecuteNonQuery();
                cnn.Close();
            }
            catch (SQLiteException sqlex)
            {
                string err = sqlex.Message;
            }
            catch
            {
            }
            finally
            {
                // This Close covers the paths where an exception skipped the explicit Close calls
                // above.
                cnn.Close();
            }
        }

        public void UpdateHistory(List<string[]> delHist)
        {
            long deleteSize = 0;
            int deleteCount = 0;
            string q = "";
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (string[] dh in delHist)
            {
                deleteCount++;
                // Size is parsed here, outside the try, so a non-numeric size throws to the
                // caller. Two entries of "100" and "250" give deleteCount 2 and deleteSize 350,
                // which are added to the stored totals below.
                deleteSize += long.Parse(dh[4]);
                if (dh[3] == null)
                {
                    dh[3] = "";
                }
                q += String.Format("insert into history values(@name{0},@action{0},@from{0},@to{0},@size{0},@date{0});", deleteCount);
                parameters.Add(new SQLiteParameter("@name" + deleteCount, dh[0]));
                parameters.Add(new SQLiteParameter("@action" + deleteCount, dh[1]));
                parameters.Add(new SQLiteParameter("@from" + deleteCount, dh[2]));
                parameters.Add(new SQLiteParameter("@to" + deleteCount, dh[3]));
                parameters.Add(new SQLiteParameter("@size" + deleteCount, dh[4]));
                parameters.Add(new SQLiteParameter("@date" + deleteCount, DateTime.Now.ToFileTime()));
            }
            SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
            try
            {
                int count = 0;
                long length = 0;
                // An empty list makes delHist[0] throw inside the try, so nothing is written.
                SQLiteCommand cmd = new SQLiteCommand(String.Format("select {0}_Count from statistics where name = @user;", delHist[0][1]), cnn);
                cmd.Parameters.AddWithValue("@user", delHist[0][0]);
                cmd.CommandType = CommandType.Text;
                SQLiteCommand cmd1 = new SQLiteCommand(String.Format("select {0}_Size from statistics where name =@user;", delHist[0][1]), cnn);
                cmd1.Parameters.AddWithValue("@user", delHist[0][0]);
                cmd1.CommandType = CommandType.Text;
                cnn.Open();
                length = long.Parse(cmd1.ExecuteScalar().ToString()) + deleteSize;
                count = int.Parse(cmd.ExecuteScalar().ToString()) + deleteCount;
                cnn.Close();
                SQLiteCommand cmd2 = new SQLiteCommand(String.Format("{0};update statistics set Delete_Count = @count,Delete_Size = @length where name = @user;", q), cnn);
                cmd2.Parameters.AddRange(parameters.ToArray());
                cmd2.Parameters.AddWithValue("@count", count);
                cmd2.Parameters.AddWithValue("@length", length);
                cmd2.Parameters.AddWithValue("@user", delHist[0][0]);
                cmd2.CommandType = CommandType.Text;
                cnn.Open();
                cmd2.ExecuteNonQuery();
                cnn.Close();
            }
            catch (SQLiteException sqlex)
            {
                string err = sqlex.Message;
            }
            catch
            {
            }
            finally
            {
                cnn.Close();
            }
        }
        #region User and History
        /// <summary>
        /// Creates the folder and both tables only when the database file is missing; an existing
        /// file is used as it is. The column order here fixes the indexes that GetHistory and
        /// GetStatistics read and the value order in every insert. name has no unique constraint,
        /// so repeated AddUser calls create duplicate statistics rows.
        /// </summary>
        public void Check()
        {
            if (!File.Exists(this.historyPath))
            {
                if (!Directory.Exists(this.historyPath.Substring(0,this.historyPath.LastIndexOf('\\'))))
                {
                    Directory.CreateDirectory(this.historyPath.Substring(0, this.historyPath.LastIndexOf('\\')));
                }
                SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
                SQLiteCommand cmd = new SQLiteCommand("create table statistics(name varchar(20) not null,Upload_Count int,Upload_Size int,Download_Count int,Download_Size int,Delete_Count int,Delete_Size int,Date varchar(200));create table history(name varchar(200),action varchar(20),_from varchar(200),_to varchar(200),size int,date varchar(200));", cnn);
                cmd.CommandType = CommandType.Text;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }

        /// <summary>
        /// Adds a zeroed statistics row stamped with the current file time; any exception is caught
        /// and the method returns without adding a row.
        /// </summary>
        public void AddUser(string displayName)
        {
            try
            {
                this.Check();
                SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
                SQLiteCommand cmd = new SQLiteCommand("insert into statistics values(@name,0,0,0,0,0,0,@date);", cnn);
                cmd.Parameters.AddWithValue("@name", displayName);
                cmd.Parameters.AddWithValue("@date", DateTime.Now.ToFileTime());
                cmd.CommandType = CommandType.Text;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Renames the name in statistics and in every history row in one command, so both tables
        /// stay keyed by the same text.
        /// </summary>
        public void EditUser(string oldDisplayName, string newDisplayName)
        {
            try
            {
                this.Check();
                SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
                SQLiteCommand cmd = new SQLiteCommand("update statistics set name = @newName where name = @oldName;update history set name = @newName where name = @oldName", cnn);
                cmd.Parameters.AddWithValue("@oldName", oldDisplayName);
                cmd.Parameters.AddWithValue("@newName", newDisplayName);
                cmd.CommandType = CommandType.Text;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Names are lowercased, so callers must compare against lowercase text; on any exception
        /// the list gathered so far is returned.
        /// </summary>
        public List<string> GetUsers()
        {
            List<string> users = new List<string>();
            try
            {
                this.Check();
                SQLiteConnection cnn = new SQLiteConnection("Data Source=" + this.historyPath + ";");
                SQLiteCommand cmd = new SQLiteCommand("select name from statistics", cnn);
                cmd.CommandType = CommandType.Text;
                SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd);
                DataSet dasStats = new DataSet();
                adp.Fill(dasStats, "users");
                foreach (DataRow dr in dasStats.Tables[0].Rows)
                {
                    users.Add(dr[0].ToString().ToLower());
                }
                return users;
            }
            catch
            {
                return users;
            }
        }
        /// <summary>
        /// Finds the lowest n for which "newuser" + n is not in the lowercased list and returns it
        /// as "NewUser" + n; for example, saved NewUser1 and newuser2 give NewUser3. Returns an
        /// empty string if an exception occurs.
        /// </summary>
        public string GetDefaultUsername()
        {
            try
            {
                this.Check();
                List<string> savedUsers = GetUsers();
                int num = 1;
                while (true)
                {
                    if (!savedUsers.Contains("newuser" + num.ToString()))
                    {
                        return "NewUser" + num.ToString();
                    }
                    else
                    {
                        num++;
                    }
                }
            }
            catch
            {
                return "";
            }
        }
        #endregion

    }
}
