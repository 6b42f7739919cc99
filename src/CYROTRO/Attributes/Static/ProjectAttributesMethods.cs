/*
 * Keeps per-drawing parameter values in a SQLite file named GalririoParameters.sqlite3 in the
 * drawing's folder. The Parameters table lists parameter names. Each Devices row ties a sysname,
 * manufacturer and model to one value for one parameter id. GetActiveFilePath gets the folder from
 * the running Visio instance, and CreateProjectAttributesDataBase prepares the file before any
 * write. DrawOnCanvas builds one Value control per parameter, and SaveParameters later reads those
 * controls back and writes each through SaveValue, which opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using CYROTRO.Attributes.Classes;

namespace CYROTRO.Attributes.Static
{
    /// <summary>
    /// The project attributes of a drawing: parameter values per sysname in
    /// folder\GalririoParameters.sqlite3, beside the drawing file.
    /// </summary>
    public static class ProjectAttributesMethods
    {
        private const string VisioAppID = "visio.application";

        /// <summary>
        /// The folder of the active drawing without a trailing backslash, "" when it is not saved.
        /// </summary>
        public static string GetActiveFilePath()
        {
            // Attaches to the Visio instance that is already running; when none is registered,
            // GetActiveObject throws a COMException, which reaches the caller.
            var visioApp = (Microsoft.Office.Interop.Visio.Application)Marshal.GetActiveObject(VisioAppID);
            string path = visioApp.ActiveDocument.Path;
            // An unsaved document has an empty Path, so callers get "" and treat the drawing as
            // having no database.
            if (string.IsNullOrEmpty(path)) return "";
            // Trimming the trailing separator lets every caller append
            // "\\GalririoParameters.sqlite3" without doubling the backslash.
            return path.TrimEnd('\\');
        }

        /// <summary>
        /// Both the file check and CREATE TABLE IF NOT EXISTS leave existing data untouched, so
        /// this can run before every save or window.
        /// </summary>
        public static void CreateProjectAttributesDataBase(string folder)
        {
            // An empty folder means an unsaved drawing, and nothing is created.
            if (string.IsNullOrEmpty(folder)) return;
            if (!System.IO.File.Exists(folder + "\\GalririoParameters.sqlite3"))
            {
                SQLiteConnection.CreateFile(folder + "\\GalririoParameters.sqlite3");
            }
            SQLite.SQLiteMethods.RunQuery(Connection(folder), @"CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
            // Devices.parameter stores a Parameters id, not a name, so reads join the two tables
            // and writes look the id up first.
            SQLite.SQLiteMethods.RunQuery(Connection(folder), @"CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
        }

        /// <summary>
        /// Renames a sysname in all its Devices rows so its values follow the renamed device. A
        /// missing file returns without creating one, and an unknown oldSysname updates no rows.
        /// </summary>
        public static void ChangeProjectAttributeSysname(string oldSysname, string newSysname, string folder)
        {
            if (!System.IO.File.Exists(folder + "\\GalririoParameters.sqlite3")) return;
            using (SQLiteConnection conn = new SQLiteConnection(Connection(folder)))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = "UPDATE Devices SET sysname = @newSysname WHERE sysname = @oldSysname";
                    comm.Parameters.AddWithValue("@newSysname", newSysname);
                    comm.Parameters.AddWithValue("@oldSysname", oldSysname);
                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the value of every Attributes.GUI.Value on the canvas for the sysname of pai.
        /// </summary>
        public static void SaveParameters(Canvas mainCanvas, string folder, ProjectAttributeItem pai)
        {
            // Callers must pass the folder of a saved drawing; an empty one throws instead of
            // writing.
            if (string.IsNullOrEmpty(folder)) throw new InvalidOperationException("The drawing is not saved, so it has no parameters database.");
            // Creates the file and tables if they are missing, so the lookups in SaveValue have
            // tables to read.
            CreateProjectAttributesDataBase(folder);
            foreach (var child in mainCanvas.Children)
            {
                // The cast expects the canvas to hold only Value controls, as DrawOnCanvas leaves
                // it; any other child throws InvalidCastException.
                GUI.Value valueControl = (GUI.Value)child;
                // The parameter name comes from the control's label, so each value is saved under
                // the name DrawOnCanvas displayed.
                SaveValue(folder, pai, valueControl.ParameterTextBlock.Text, valueControl.ValueTextBox.Text);
            }
        }

        /// <summary>
        /// One Value control per parameter, 30 px apart, with the value stored for the sysname of
        /// the row selected in the grid.
        /// </summary>
        public static void DrawOnCanvas(Canvas mainCanvas, Label label, string folder, DataGrid projectAttributesGrid)
        {
            // Clearing comes first, so the canvas ends up empty and zero-height when no row is
            // selected or the file is missing.
            mainCanvas.Children.Clear();
            mainCanvas.Height = 0;
            ProjectAttributeItem pai = projectAttributesGrid.SelectedItem as ProjectAttributeItem;
            if (pai == null) return;
            // The label shows the sysname even when no database exists yet; in that case the
            // canvas stays empty.
            label.Content = pai.Sysname;
            if (!System.IO.File.Exists(folder + "\\GalririoParameters.sqlite3")) return;

            // Values are read once into a dictionary keyed by parameter name, so each control
            // below looks up its value without another query.
            Dictionary<string, string> values = GetValues(folder, pai.Sysname);
            // Lists every parameter name, including those with no row for this sysname; those get
            // an empty text box.
            List<string> parameters = SQLite.SQLiteMethods.ReturnList(Connection(folder), @"SELECT * FROM Parameters", "parameter");
            int t = 0;
            foreach (string item in parameters)
            {
                // Height grows by 30 px per control. For example, 4 parameters give a 120 px
                // canvas with tops at 0, 30, 60 and 90.
                mainCanvas.Height += 30;
                GUI.Value valueControl = new GUI.Value(item, values.ContainsKey(item) ? values[item] : "");
                mainCanvas.Children.Add(valueControl);
                Canvas.SetLeft(valueControl, 20);
                Canvas.SetTop(valueControl, t * 30);
                t += 1;
            }
        }

        private static string Connection(string folder)
        {
            return "Data Source=" + folder + "\\GalririoParameters.sqlite3";
        }

        private static Dictionary<string, string> GetValues(string folder, string sysname)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (SQLiteConnection conn = new SQLiteConnection(Connection(folder)))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = "SELECT P.parameter, D.value FROM Devices AS D, Parameters AS P WHERE D.parameter = P.id AND D.sysname = @sysname";
                    comm.Parameters.AddWithValue("@sysname", sysname);
                    using (SQLiteDataReader read = comm.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            // If a sysname has several rows for one parameter, the indexer
                            // overwrites earlier ones and the last row read wins.
                            values[Convert.ToString(read["parameter"])] = Convert.ToString(read["value"]);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Writes one value. It looks up the parameter id by name, then finds the Devices row for
        /// this sysname and id. With no such row it inserts one; otherwise it updates manufacturer,
        /// model and value on that row.
        /// </summary>
        private static void SaveValue(string folder, ProjectAttributeItem pai, string parameter, string value)
        {
            using (SQLiteConnection conn = new SQLiteConnection(Connection(folder)))
            {
                conn.Open();
                using (SQLiteCommand comm = conn.CreateCommand())
                {
                    comm.CommandText = "SELECT id FROM Parameters WHERE parameter = @parameter";
                    comm.Parameters.AddWithValue("@parameter", parameter);
                    object parameterID = comm.ExecuteScalar();
                    // A name that is not in Parameters writes nothing.
                    if (parameterID == null) return;

                    // Clears the first binding before the command is reused for statements with
                    // other parameter names.
                    comm.Parameters.Clear();
                    comm.CommandText = "SELECT id FROM Devices WHERE sysname = @sysname AND parameter = @parameterID";
                    comm.Parameters.AddWithValue("@sysname", pai.Sysname);
                    comm.Parameters.AddWithValue("@parameterID", parameterID);
                    object id = comm.ExecuteScalar();

                    // The INSERT reuses @sysname and @parameterID, which are still bound from the
                    // lookup; the UPDATE keys on @id instead.
                    comm.CommandText = id == null
                        ? "INSERT INTO Devices(sysname, manufacturer, model, value, parameter) VALUES (@sysname, @manufacturer, @model, @value, @parameterID)"
                        : "UPDATE Devices SET manufacturer = @manufacturer, model = @model, value = @value WHERE id = @id";
                    comm.Parameters.AddWithValue("@manufacturer", pai.Manufacturer);
                    comm.Parameters.AddWithValue("@model", pai.Model);
                    comm.Parameters.AddWithValue("@value", value);
                    if (id != null) comm.Parameters.AddWithValue("@id", id);
                    comm.ExecuteNonQuery();
                }
            }
        }
    }
}
