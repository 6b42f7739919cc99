/*
 * Fills a canvas with one Value row per parameter name in Parameters.sqlite3 under
 * drawingFilepath, prefilled with the values stored for the device selected in a data grid.
 * DrawParametersOnCanvas clears the canvas, labels it with the selection's manufacturer and model,
 * reads that model's Devices rows and the list of parameter names, then stacks the rows 30 units
 * apart. FindValue picks each row's value, with "0" as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CYROTRO.Parameters.Static
{
    public static class ParametersMethods
    {
        public static void DrawParametersOnCanvas(Canvas MainCanvas, Label ManufacturerLabel, string drawingFilepath, DataGrid ParametersDataGrid)
        {
            try
            {
                // Clearing first makes a new selection replace the previous rows rather than add
                // to them.
                MainCanvas.Children.Clear();
                MainCanvas.Height = 0;
                Additional.GalririoItemParameter selected = (Additional.GalririoItemParameter)ParametersDataGrid.SelectedItem;
                ManufacturerLabel.Content = selected.Manufacturer + " " + selected.Model;
                // If the database file is missing, the canvas stays empty with only the label
                // updated.
                if (System.IO.File.Exists(drawingFilepath + "\\Parameters.sqlite3"))
                {
                    // Rows are matched by manufacturer and model rather than sysname, so every
                    // device of the same model shows the same values.
                    List<Additional.GalririoItemParameter> deviceParameters = SQLite.SQLiteMethods.ReturnGalririoItemParameters("Data Source=" + drawingFilepath + "\\Parameters.sqlite3", String.Format("SELECT * FROM Devices WHERE manufacturer='{0}' AND model='{1}'", EscapeSql(selected.Manufacturer), EscapeSql(selected.Model)));

                    List<string> ParametersTypes = SQLite.SQLiteMethods.ReturnList("Data Source=" + drawingFilepath + "\\Parameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
                    int t = 0;
                    foreach (string item in ParametersTypes)
                    {
                        MainCanvas.Height += 30;
                        Attributes.GUI.Value valueControl = new Attributes.GUI.Value(item, FindValue(item, deviceParameters));
                        MainCanvas.Children.Add(valueControl);

                        Canvas.SetLeft(valueControl, 20);
                        Canvas.SetTop(valueControl, t * 30);
                        t += 1;
                    }
                    // One spare 30 is added below the last row, and the height never drops below
                    // 450: 5 parameters give 180, which is raised to 450, while 20 give 630.
                    MainCanvas.Height += 30;
                    if (MainCanvas.Height < 450)
                    {
                        MainCanvas.Height = 450;

                    }
                }
            }
            catch (NullReferenceException)
            {
                // Nothing is selected in the grid: the canvas stays cleared.
            }
        }
        /// <summary>
        /// Returns the Value of the first row whose ParameterForeign equals parameter, or "0" when
        /// no row matches or the list is empty.
        /// </summary>
        private static string FindValue(string parameter, List<Additional.GalririoItemParameter> parameters)
        {
            string v = "0";
            Additional.GalririoItemParameter pa = null;
            if (parameters.Count > 0)
            {
                List<Additional.GalririoItemParameter> searchList = parameters.Where(x => x.ParameterForeign == parameter).ToList();
                if (searchList.Count > 0)
                {
                    pa = searchList.First();
                }
            }
            if (pa != null)
            {
                v = pa.Value;
            }
            return v;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, e.g. it's becomes it''s; null
        /// stays null.
        /// </summary>
        private static string EscapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
