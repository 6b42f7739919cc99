/*
 * Static helpers that open a new SQLite connection for each call, run one command and map the
 * result to strings, lists, or attribute, device and option objects. Some methods take a full
 * connection string. Others build it from a name under C:\Users\Public\SharedLibrary, whose files
 * carry an .xml extension but are opened as SQLite version 3 databases. ReturnProjectAttributes
 * and ReturnGalririoItemParameters call ReturnValue once per row to turn a parameter id into its
 * name, so each row costs one extra connection. GetDeviceInfo packs a row into one '?'-joined
 * string, splits it back, and parses its power field with GetDouble.
 */
using CYROTRO.Additional;
using CYROTRO.Attributes.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace CYROTRO.SQLite
{
    /// <summary>
    /// Keeps no state between calls, and each method creates and disposes its own connection, so no
    /// public method relies on another having run first.
    /// </summary>
    public static class SQLiteMethods
    {
        /// <summary>
        /// Method for parsing attribute from SQLite 
        /// </summary>
        /// <param name="connection">Data source (i.e. Data Source=C:\Users\Public\GALRIRIO\HUA\HUA.xml;Version=3;</param>
        /// <param name="command">ComandText (i.e. SELECT sysname, manufacturer, model, value FROM Project_Attributes WHERE block_id='1' OR block_id='0')</param>
        /// <returns>List of attributes from 'Attributes' class</returns>
        public static List<ProjectAttribute> ReturnProjectAttributes(string connection, string command)
        {
            // Rows are added in the order the reader returns them, and a query with no rows gives
            // an empty list rather than null.
            List<ProjectAttribute> values = new List<ProjectAttribute>();
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;
                    using (SQLiteDataReader read = comm.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            ProjectAttribute at = new ProjectAttribute();
                            // Each named column must be in the command's result set, or the reader
                            // indexer throws. A NULL value becomes an empty string, because
                            // DBNull.ToString() returns "".
                            at.Sysname = read["sysname"].ToString();
                            at.Manufacturer = read["manufacturer"].ToString();
                            at.Model = read["model"].ToString();
                            at.Value = read["value"].ToString();
                            // The parameter column holds an id, and ReturnValue resolves it on a
                            // second connection while this reader is still open. Single quotes in
                            // the id are doubled so the value stays inside the quoted literal. A
                            // lookup that fails or finds no row yields an empty string instead of
                            // throwing.
                            at.ParameterForeign = ReturnValue(connection, string.Format("SELECT parameter FROM Parameters WHERE id='{0}'", 
                                read["parameter"].ToString().Replace("'", "''")));
                            values.Add(at);
                        }
                    }
                    conn.Close();
                }
                return values;
            }
        }

        #region AddForeignKey for columns

        /// <summary>
        /// Method for getting foreign key from the columns of SQLite table
        /// </summary>
        /// <param name="Database">Database source (i.e. C:\Users\Public\GALRIRIO\HUA\HUA.xml)</param>
        /// <param name="commandText">ComandText (i.e. "SELECT Size FROM Projects WHERE id='" + project_id + "'")</param>
        public static string GetSizeSQLite(string Database, string commandText)
        {
            // When the file check fails, no connection is opened and null is returned.
            if (File.Exists("C:\\Users\\Public\\" +
                @"\SharedLibrary\" + Database + ".xml"))
            {
                string final;
                using (SQLiteConnection cnn = new
                    SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    cnn.Open();
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = commandText;
                        cmd.CommandType = CommandType.Text;
                        // The null-conditional turns an empty result set into null instead of an
                        // exception, so null also means "no row". A NULL column comes back as an
                        // empty string through DBNull.ToString().
                        final = cmd.ExecuteScalar()?.ToString();
                        cmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }
                return final;
            }
            else
                return null;
        }

        /// <summary>
        /// Method for getting foreign key from the columns of SQLite table
        /// </summary>
        /// <param name="Database">Database source (i.e. C:\Users\Public\GALRIRIO\HUA\HUA.xml)</param>
        /// <param name="commandText">ComandText (i.e. "SELECT Name FROM Preference_Manufacturers WHERE name='" + manufacturer + "'")</param>
        public static string GetInfoSQLite(string Database, string commandText)
        {
            // Every failure handled here ends as an empty string: a missing file, a
            // SQLiteException from the query, or a query with no rows. In the last case
            // ExecuteScalar gives null, and ToString throws a NullReferenceException that is
            // caught.
            string getInfo;
            if (File.Exists("C:\\Users\\Public\\" +
                @"SharedLibrary\" + Database + ".xml"))
            {
                using (SQLiteConnection cnn = new
                    SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    cnn.Open();
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = commandText;
                        cmd.CommandType = CommandType.Text;
                        // Only execution is guarded, so an exception from Open or from building
                        // the connection still reaches the caller.
                        try
                        {
                            getInfo = cmd.ExecuteScalar().ToString();
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException)
                        {
                            getInfo = "";
                        }
                        catch (NullReferenceException)
                        {
                            getInfo = "";
                        }
                    }
                    cnn.Close();
                }
            }
            else
            {
                getInfo = "";
            }
            return getInfo;
        }

        #endregion AddForeignKey for columns

        /// <summary>
        /// Runs a statement only for its side effects and returns nothing. Unlike ReturnValue, any
        /// exception from opening or executing goes to the caller.
        /// </summary>
        public static void RunQuery(string connection, string command)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;
                    comm.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. Any exception gives an empty string,
        /// including a bad connection string, a failing query, or no rows (a null scalar throws on
        /// ToString). Callers therefore cannot tell an empty stored value from a failure.
        /// </summary>
        public static string ReturnValue(string connection, string command)
        {
            string value = "";

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();
                    using (SQLiteCommand comm = conn.CreateCommand())
                    {
                        comm.CommandText = command;
                        comm.CommandType = CommandType.Text;
                        value = comm.ExecuteScalar().ToString();
                    }
                    conn.Close();
                }
                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Return list of string i.e. manufacturers
        /// </summary>
        /// <param name="connection">i.e. Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3</param>
        /// <param name="command">i.e. SELECT Name FROM Preference_Manufacturers</param>
        /// <param name="whatToParse">i.e. Name</param>
        public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
            // whatToParse names the column read from every row. Convert.ToString turns NULL
            // (DBNull) into an empty string, while an unknown column name throws and is not
            // caught.
            List<string> info = new List<string>();

            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;
                    using (SQLiteDataReader read = comm.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            info.Add(Convert.ToString(read[whatToParse]));
                        }
                    }
                    conn.Close();
                }
                return info;
            }
        }

        /// <summary>
        /// Metoda pro vyhledání prvku v databázi a načtení základních parametrů prvku
        /// </summary>
        /// <param name="database">Název databáze od daného výrobce</param>
        /// <param name="table">Název tabulky, bud Preferences nebo User_Preferences</param>
        /// <param name="manufacturer">Název výrobce</param>
        /// <param name="model">Název modelu</param>
        /// <returns>Výrobce + Model + Název bloku bez připojovaný prvků</returns>
        public static Device GetDeviceInfo(string database, string table, string manufacturer, string model)
        {
            // Only the model is used to find the row, compared case-insensitively by upper-casing
            // both the column and the argument. The manufacturer argument only feeds FullName.
            Device actualDevice = new Device();
            using (SQLiteConnection cnn = new
                SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + database + ".xml;Version=3"))
            {
                cnn.Open();
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // The eleven columns are joined into one string with '?' separators, and
                    // ifnull turns each NULL into an empty string, so a single ExecuteScalar
                    // fetches the whole row. The table name goes inside a quoted name with its
                    // single quotes doubled. The field order here must match the indexes used
                    // after the split.
                    cmd.CommandText = "SELECT ifnull(Manuf, '') || '?' || ifnull(Mod, '') || '?' || ifnull(Sysname, '') || '?' || ifnull(INs, '') || '?' || ifnull(OUTs, '') || '?' || ifnull(Power, '') || '?' || ifnull(Options, '') || '?' || ifnull(Type, '') || '?' || ifnull(Options_Hard, '') || '?' || ifnull(User, '') || '?' || ifnull(Comment, '') FROM '" + table.Replace("'", "''") + "' WHERE upper(Model) = @model";
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    cmd.CommandType = CommandType.Text;

                    // With several matching rows only the first is used. With none, ExecuteScalar
                    // returns null and ToString throws a NullReferenceException that this method
                    // does not catch.
                    string actualDeviceInfo = cmd.ExecuteScalar().ToString();
                    cmd.ExecuteNonQuery();
                    // The split relies on no field containing '?'. Otherwise later fields shift to
                    // higher indexes. Example: "M?X1?S?2?4?12,5?o?T?h?u?c" gives Manufacturer "M",
                    // Model "X1", Power 12.5 through GetDouble, and Comment "c".
                    string[] values = actualDeviceInfo.Split('?');
                    actualDevice.Manufacturer = values[0];
                    actualDevice.Model = values[1];
                    actualDevice.Sysname = values[2];
                    actualDevice.INs = values[3];
                    actualDevice.OUTs = values[4];
                    actualDevice.Power = GetDouble(values[5], 0.0);
                    actualDevice.SoftOptions = values[6];
                    actualDevice.BlockForm = values[7];
                    actualDevice.HardOptions = values[8];
                    // FullName is built from the caller's arguments, and BlockName from the stored
                    // values, so they can differ. For example, manufacturer "M" and model "x1"
                    // matching a stored "X1" give FullName "Mx1_1" and BlockName "MX1_1".
                    actualDevice.FullName = manufacturer + model + "_1";
                    actualDevice.BlockName = actualDevice.Manufacturer + actualDevice.Model + "_1";
                    actualDevice.User = values[9];
                    actualDevice.Comment = values[10];
                }
                cnn.Close();
            }
            return actualDevice;
        }

        /// <summary>
        /// Accepts a comma or a point as the decimal mark. It turns commas into points and parses
        /// with a fixed '.' separator, so the result does not depend on the current culture.
        /// Example: "12,5" and "12.5" both give 12.5, while "abc" or "" give defaultValue. A null
        /// value throws at Replace.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            value = value.Replace(",", ".");
            double result;
            return double.TryParse(value, NumberStyles.Any, new NumberFormatInfo {NumberDecimalSeparator="."}, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Parsování seznamu hardwarových výbav
        /// </summary>
        public static List<HardOption> GetHardOptions(string manufacturer, string model)
        {
            // The manufacturer name picks both the database file and the row filter, and both
            // filters compare upper-cased values, so case is ignored. Each matching row becomes
            // one HardOption, and no matches give an empty list. All seven columns must exist in
            // Options_Hard, or the indexer throws.
            List<HardOption> hardOptions = new List<HardOption>();

            using (SQLiteConnection cnn = new
                SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + manufacturer + ".xml;Version=3"))
            {
                cnn.Open();
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    cmd.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    using (SQLiteDataReader readerPreferences = cmd.ExecuteReader())
                    {
                        while (readerPreferences.Read())
                        {
                            HardOption item = new HardOption();
                            item.Manufacturer = readerPreferences["Manufacturer"].ToString();
                            item.Model = readerPreferences["Model"].ToString();
                            item.INs = readerPreferences["INs"].ToString();
                            item.OUTs = readerPreferences["OUTs"].ToString();
                            item.Comment = readerPreferences["Comment"].ToString();
                            item.Power = readerPreferences["Power"].ToString();
                            item.OptName = readerPreferences["OptName"].ToString();
                            hardOptions.Add(item);
                        }
                    }
                }
                cnn.Close();
            }
            return hardOptions;
        }

        /// <summary>
        /// Parsování názvu hardwarové výbavy
        /// </summary>
        public static HardOption GetHardOption(string manufacturer, string model)
        {
            // Here the model argument is compared with OptName, ignoring case. The loop writes
            // every row into the same object, so with several matches the last row read wins. With
            // no match, the HardOption comes back with its default property values rather than
            // null.
            HardOption hardOptions = new HardOption();

            using (SQLiteConnection cnn = new
                SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + manufacturer + ".xml;Version=3"))
            {
                cnn.Open();
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(OptName) = @model";
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    using (SQLiteDataReader readerPreferences = cmd.ExecuteReader())
                    {
                        while (readerPreferences.Read())
                        {
                            hardOptions.Manufacturer = readerPreferences["Manufacturer"].ToString();
                            hardOptions.Model = readerPreferences["Model"].ToString();
                            hardOptions.INs = readerPreferences["INs"].ToString();
                            hardOptions.OUTs = readerPreferences["OUTs"].ToString();
                            hardOptions.Comment = readerPreferences["Comment"].ToString();
                            hardOptions.Power = readerPreferences["Power"].ToString();
                            hardOptions.OptName = readerPreferences["OptName"].ToString();
                        }
                    }
                }
                cnn.Close();
            }
            return hardOptions;
        }

        /// <summary>
        /// Parsování seznamu softwarových výbav
        /// </summary>
        public static List<SoftOption> GetSoftOptions(string manufacturer, string model)
        {
            // Same lookup as GetHardOptions but against the Options table. Only manufacturer,
            // model, comment and option name are mapped, and no matches give an empty list.
            List<SoftOption> softOptions = new List<SoftOption>();

            using (SQLiteConnection cnn = new
                SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + manufacturer + ".xml;Version=3"))
            {
                cnn.Open();
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    cmd.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    cmd.CommandType = CommandType.Text;
                    using (SQLiteDataReader readerPreferences = cmd.ExecuteReader())
                    {
                        while (readerPreferences.Read())
                        {
                            SoftOption item = new SoftOption();
                            item.Manufacturer = readerPreferences["Manufacturer"].ToString();
                            item.Model = readerPreferences["Model"].ToString();
                            item.Comment = readerPreferences["Comment"].ToString();
                            item.OptName = readerPreferences["OptName"].ToString();
                            softOptions.Add(item);
                        }
                    }
                }
                cnn.Close();
            }
            return softOptions;
        }

        /// <summary>
        /// Same row mapping as ReturnProjectAttributes but without a sysname column. The command
        /// must return manufacturer, model, value and parameter. Each parameter id is resolved
        /// through ReturnValue on a separate connection and becomes an empty string if the lookup
        /// fails.
        /// </summary>
        public static List<GalririoItemParameter> ReturnGalririoItemParameters(string connection, string command)
        {
            List<GalririoItemParameter> values = new List<GalririoItemParameter>();
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = command;
                    comm.CommandType = CommandType.Text;
                    using (SQLiteDataReader read = comm.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            GalririoItemParameter item = new GalririoItemParameter();
                            item.Manufacturer = read["manufacturer"].ToString();
                            item.Model = read["model"].ToString();
                            item.Value = read["value"].ToString();
                            item.ParameterForeign = ReturnValue(connection, string.Format("SELECT parameter FROM Parameters WHERE id='{0}'", read["parameter"].ToString().Replace("'", "''")));
                            values.Add(item);
                        }
                    }
                    conn.Close();
                }
                return values;
            }
        }
    }
}
