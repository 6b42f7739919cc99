/*
 * Edits one device's values for every parameter listed in GalririoParameters.sqlite3 under
 * addressOfBases. The constructor reads the stored Devices rows for the given sysname, then adds
 * one Value row per parameter name to MainCanvas, each prefilled through FindValue. Submitting
 * walks those rows in canvas order and writes each back to Devices, keyed by sysname and the
 * parameter's id, then closes the window. All SQL is built by string formatting, and text values
 * pass through EscapeSql first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYROTRO.Attributes.GUI
{
    public partial class ParameterValues : Window
    {
        /// <summary>
        /// Folder holding the database file; the three fields below identify the device and are
        /// written into every saved row.
        /// </summary>
        private string addressOfBases;
        private string manufacturer;
        private string model;
        private string sysname;

        public ParameterValues(string addressOfBases, string Sysname, string Manufacturer, string Model)
        {
            InitializeComponent();
            this.addressOfBases = addressOfBases;
            this.manufacturer = Manufacturer;
            this.model = Model;
            this.sysname = Sysname;
            ManufacturerLabel.Content = Manufacturer + " " + Model;

            // Only Devices is created here, so the Parameters query below needs that table to
            // exist already.
            SQLite.SQLiteMethods.RunQuery("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", @"CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            List<Attributes.Classes.ProjectAttribute> storedValues = SQLite.SQLiteMethods.ReturnProjectAttributes("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT * FROM Devices WHERE sysname='{0}'", EscapeSql(Sysname)));

            List<string> parameterNames = SQLite.SQLiteMethods.ReturnList("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
            int rowIndex = 0;
            foreach (string parameter in parameterNames)
            {
                // Each parameter adds 30 to the canvas height, and the row is placed at rowIndex *
                // 30, so the third row sits at 60.
                MainCanvas.Height += 30;
                Value row = new Value(parameter, FindValue(parameter, storedValues));
                MainCanvas.Children.Add(row);
                Canvas.SetLeft(row, 20);
                Canvas.SetTop(row, rowIndex * 30);
                rowIndex += 1;
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // Every canvas child is cast to Value, so the canvas must hold only the rows added by
            // the constructor.
            for (int i = 0; i < MainCanvas.Children.Count; i++)
            {
                Value row = (Value)MainCanvas.Children[i];
                string parameter = row.ParameterTextBlock.Text;
                string value = row.ValueTextBox.Text;
                // If the file is missing, the loop stops at the first row with a message and
                // returns without closing, so the window stays open.
                if (System.IO.File.Exists(addressOfBases + "\\GalririoParameters.sqlite3"))
                {
                    // The parameter's id is looked up by name and then used, together with
                    // sysname, as the key for the device row.
                    string parameterID = SQLite.SQLiteMethods.ReturnValue("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", EscapeSql(parameter)));
                    string id = SQLite.SQLiteMethods.ReturnValue("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", String.Format("SELECT ID FROM Devices WHERE sysname='{0}' and parameter={1}", EscapeSql(sysname), parameterID));
                    // An empty id means no Devices row exists yet for this sysname and parameter,
                    // so a new row gets an autoincremented id; otherwise REPLACE with the existing
                    // id replaces that row in place.
                    if (id == "")
                    {
                        SQLite.SQLiteMethods.RunQuery("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}','{4}')", EscapeSql(sysname), EscapeSql(manufacturer), EscapeSql(model), EscapeSql(value), parameterID));
                    }
                    else
                    {
                        SQLite.SQLiteMethods.RunQuery("Data Source=" + addressOfBases + "\\GalririoParameters.sqlite3", String.Format("REPLACE INTO Devices(id, sysname, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}', '{5}')", id, EscapeSql(sysname), EscapeSql(manufacturer), EscapeSql(model), EscapeSql(value), parameterID));
                    }
                }
                else
                {
                    MessageBox.Show("There is no parameters database");
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// Returns the Value of the first stored row whose ParameterForeign equals parameter, or
        /// "0" when no row matches, including when the list is empty.
        /// </summary>
        private string FindValue(string parameter, List<Attributes.Classes.ProjectAttribute> parameters)
        {
            string value = "0";
            Attributes.Classes.ProjectAttribute attribute = null;
            if (parameters.Count > 0)
            {
                List<Attributes.Classes.ProjectAttribute> searchList = parameters.Where(x => x.ParameterForeign == parameter).ToList();
                if (searchList.Count > 0)
                {
                    attribute = searchList.First();
                }
            }
            if (attribute != null)
            {
                value = attribute.Value;
            }
            return value;
        }

        /// <summary>
        /// Doubles single quotes so the text fits inside a quoted SQL literal, e.g. it's becomes
        /// it''s; null stays null.
        /// </summary>
        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
