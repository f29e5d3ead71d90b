// Stand-in for the MySqlBackup backup library, which no registry serves in the form the wizard
// calls: a small working replacement on MySql.Data with only the members the wizard uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MySql.Data.Types;

namespace MySql.Data.MySqlClient
{
    public class ExportProgressArg : EventArgs
    {
        public int PercentageCompleted { get; private set; }

        public ExportProgressArg(int percentageCompleted)
        {
            PercentageCompleted = percentageCompleted;
        }
    }

    public class ImportProgressArg : EventArgs
    {
        public int PercentageCompleted { get; private set; }

        public ImportProgressArg(int percentageCompleted)
        {
            PercentageCompleted = percentageCompleted;
        }
    }

    public class MySqlBackupCompleteArg : EventArgs
    {
    }

    /// <summary>
    /// Export writes every table of the connection's database as SQL statements, one per line
    /// but for the multi-line table definitions, each ending with ";"; Import runs them back.
    /// Events are raised on the calling thread.
    /// </summary>
    public class MySqlBackup
    {
        public delegate void progressComplete(object sender, MySqlBackupCompleteArg e);
        public delegate void exportProgressChange(object sender, ExportProgressArg e);
        public delegate void importProgressChange(object sender, ImportProgressArg e);

        public event progressComplete ProgressCompleted;
        public event exportProgressChange ExportProgressChanged;
        public event importProgressChange ImportProgressChanged;

        /// <summary>
        /// Counts the rows before the export, so ExportProgressChanged can report a percentage.
        /// </summary>
        public bool CalculateTotalRowsFromDatabase { get; set; }

        private readonly string connectionString;

        public MySqlBackup(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void Export(string file)
        {
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                con.Open();
                List<string> tables = new List<string>();
                // Only base tables are written; views, routines, triggers and events, which the
                // library can also export, never reach the file.
                using (MySqlCommand cmd = new MySqlCommand("SHOW FULL TABLES WHERE Table_type = 'BASE TABLE'", con))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        tables.Add("`" + reader.GetString(0).Replace("`", "``") + "`");
                }

                long totalRows = 0;
                if (CalculateTotalRowsFromDatabase)
                {
                    foreach (string table in tables)
                        totalRows += Convert.ToInt64(new MySqlCommand("SELECT COUNT(*) FROM " + table, con).ExecuteScalar());
                }

                long doneRows = 0;
                int lastPercentage = -1;
                using (StreamWriter writer = new StreamWriter(file, false, new UTF8Encoding(false)))
                {
                    writer.WriteLine("SET SQL_MODE = 'NO_AUTO_VALUE_ON_ZERO';");
                    writer.WriteLine("SET FOREIGN_KEY_CHECKS = 0;");
                    foreach (string table in tables)
                    {
                        writer.WriteLine("DROP TABLE IF EXISTS " + table + ";");
                        using (MySqlCommand cmd = new MySqlCommand("SHOW CREATE TABLE " + table, con))
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            reader.Read();
                            writer.WriteLine(reader.GetString(1) + ";");
                        }

                        using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM " + table, con))
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string[] values = new string[reader.FieldCount];
                                for (int i = 0; i < values.Length; i++)
                                    values[i] = SqlLiteral(reader.GetValue(i));
                                writer.WriteLine("INSERT INTO " + table + " VALUES (" + string.Join(", ", values) + ");");

                                doneRows++;
                                if (CalculateTotalRowsFromDatabase)
                                {
                                    int percentage = (int)(doneRows * 100 / totalRows);
                                    if (percentage != lastPercentage && ExportProgressChanged != null)
                                        ExportProgressChanged(this, new ExportProgressArg(percentage));
                                    lastPercentage = percentage;
                                }
                            }
                        }
                    }
                }

                // A database without rows is done at once.
                if (CalculateTotalRowsFromDatabase && totalRows == 0 && ExportProgressChanged != null)
                    ExportProgressChanged(this, new ExportProgressArg(100));
            }

            if (ProgressCompleted != null)
                ProgressCompleted(this, new MySqlBackupCompleteArg());
        }

        public void Import(string file)
        {
            List<string> statements = new List<string>();
            StringBuilder statement = new StringBuilder();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                statement.AppendLine(line);
                if (line.TrimEnd().EndsWith(";"))
                {
                    statements.Add(statement.ToString());
                    statement.Clear();
                }
            }

            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                con.Open();
                for (int i = 0; i < statements.Count; i++)
                {
                    new MySqlCommand(statements[i], con).ExecuteNonQuery();
                    if (ImportProgressChanged != null)
                        ImportProgressChanged(this, new ImportProgressArg((i + 1) * 100 / statements.Count));
                }
            }

            if (ProgressCompleted != null)
                ProgressCompleted(this, new MySqlBackupCompleteArg());
        }

        /// <summary>
        /// Writes a value as a SQL literal: text is quoted with its line breaks escaped, so a
        /// row stays on one line, and binary data is written in hexadecimal.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            if (value is DBNull)
                return "NULL";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is byte[])
                return "X'" + BitConverter.ToString((byte[])value).Replace("-", "") + "'";
            if (value is DateTime)
                value = new MySqlDateTime((DateTime)value);
            if (value is MySqlDateTime)
            {
                MySqlDateTime date = (MySqlDateTime)value;
                return string.Format(CultureInfo.InvariantCulture, "'{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000000}'",
                    date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Microsecond);
            }

            TypeCode code = Convert.GetTypeCode(value);
            if (code == TypeCode.Single || code == TypeCode.Double)
                return ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture);
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);

            StringBuilder text = new StringBuilder("'");
            foreach (char c in Convert.ToString(value, CultureInfo.InvariantCulture))
            {
                switch (c)
                {
                    case '\\': text.Append("\\\\"); break;
                    case '\'': text.Append("\\'"); break;
                    case '\0': text.Append("\\0"); break;
                    case '\n': text.Append("\\n"); break;
                    case '\r': text.Append("\\r"); break;
                    case '\x1a': text.Append("\\Z"); break;
                    default: text.Append(c); break;
                }
            }
            return text.Append("'").ToString();
        }
    }
}
