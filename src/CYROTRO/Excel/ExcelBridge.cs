/*
 * Exports equipment, coordinate and cable lists to .xlsx workbooks with SpreadsheetLight, after a
 * save dialog asks for the target path. Each export writes the caller's header names in row 1 with
 * a filled, bordered style, then one bordered row per source item from row 2 at fixed column
 * positions. Each then autofits the columns, saves the workbook and shows a confirmation. The
 * equipment export also reads a shared SQLite file: alias rows rename manufacturers on output,
 * parameter names become extra header columns filled from device rows, and a second "Sum" sheet
 * totals quantities per model. Cancelling the dialog writes nothing.
 */
using CYROTRO.Additional;
using CYROTRO.GUI;
using CYROTRO.SQLite;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Color = System.Drawing.Color;

namespace CYROTRO.Excel
{
    public static class Excel // simple Excel-application actions
    {
        /// <summary>
        /// Folder that holds Parameters.sqlite3 for the equipment export; LoadManufacturerAliases
        /// builds its own literal path to the same file instead of using this field.
        /// </summary>
        private static string _addressOfBases = @"C:\Users\Public\SharedLibrary";

        #region Manufacturer Aliases

        /// <summary>
        /// Reads every ManufacturerAlias row from Parameters.sqlite3 in the shared folder. It
        /// returns an empty list when that table does not exist, so callers can pass the result
        /// straight to ReplaceManufacturer without checking it.
        /// </summary>
        public static List<ManufacturerAlias> LoadManufacturerAliases()
        {
            List<ManufacturerAlias> list = new List<ManufacturerAlias>();

            string dbPath = @"C:\Users\Public\SharedLibrary\Parameters.sqlite3";
            string connectionString = $"Data Source={dbPath};Version=3;";

            using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                connection.Open();

                // Asks the SQLite catalog whether the table exists. ExecuteScalar yields null when
                // no row matches, and that null is the signal to stop early.
                string checkTableSql = "SELECT name FROM sqlite_master WHERE type='table' AND name='ManufacturerAliases';";
                using (var checkCmd = new System.Data.SQLite.SQLiteCommand(checkTableSql, connection))
                {
                    var exists = checkCmd.ExecuteScalar();
                    if (exists == null)
                    {
                        // Returning from inside the using blocks still disposes the command and
                        // the connection.
                        return list;
                    }
                }

                string sql = "SELECT Name1, Name2, UseAsDefaultExport FROM ManufacturerAliases";
                using (var cmd = new System.Data.SQLite.SQLiteCommand(sql, connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A row counts as a default-export alias only when the stored integer is
                        // exactly 1. For example, 1 gives true, while 0 or 2 give false.
                        list.Add(new ManufacturerAlias
                        {
                            Name1 = reader.GetString(0),
                            Name2 = reader.GetString(1),
                            UseAsDefaultExport = reader.GetInt32(2) == 1
                        });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Maps a manufacturer name to its export alias. It takes the first alias whose
        /// UseAsDefaultExport is set and whose Name1 matches case-insensitively, then returns that
        /// alias's Name2. With an alias ("foo", "Foo Ltd", true), the input "FOO" becomes "Foo
        /// Ltd". An input with no match comes back unchanged.
        /// </summary>
        public static string ReplaceManufacturer(string manufacturer, List<ManufacturerAlias> aliases)
        {
            // Null, empty or whitespace names are returned as given, without searching the
            // aliases.
            if (string.IsNullOrWhiteSpace(manufacturer))
                return manufacturer;

            var alias = aliases.FirstOrDefault(a =>
                a.UseAsDefaultExport &&
                string.Equals(a.Name1, manufacturer, StringComparison.OrdinalIgnoreCase));

            return alias != null ? alias.Name2 : manufacturer;
        }

        #endregion

        #region Excel Exports

        /// <summary>
        /// Writes a detail sheet named worksheetName with one row per source item, followed by a
        /// "Sum" sheet with one row per distinct model. The detail rows fill columns 1 to 10 in a
        /// fixed order, so headerNames is expected to list exactly those ten titles. The parameter
        /// columns start right after the last header. If there are fewer than ten titles, the Power
        /// and IP values land in the parameter columns.
        /// </summary>
        public static void ExportEquipmentSpreadSheet(List<GalririoItem> source, List<string> headerNames, string worksheetName)
        {
            // Aliases are loaded before the dialog opens, so the database is read even when the
            // user cancels.
            var aliases = LoadManufacturerAliases();

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel file (*.xlsx)|*.xlsx",
                InitialDirectory = @"C:\"
            };

            // ShowDialog returns a nullable bool, and both null and false are treated as a cancel.
            if (saveFileDialog.ShowDialog() ?? false)
            {
                // MAIN
                List<GalririoItem> galririoItemsSc = source.GroupBy(x => x.Model)
                    .Select(cl => new GalririoItem
                    {
                        Manufacturer = ReplaceManufacturer(cl.First().Manufacturer, aliases),
                        Model = cl.First().Model,
                        Type = cl.First().Type,
                        Quantity = cl.Sum(c => Convert.ToInt32(c.Quantity)).ToString(),
                        Description = cl.First().Description
                    }).OrderBy(x => string.IsNullOrEmpty(x.Manufacturer)).ThenBy(x => x.Type).ThenBy(x => x.Manufacturer).ToList();

                using (SpreadsheetLight.SLDocument sl = new SpreadsheetLight.SLDocument())
                {
                    // Adds the main sheet. The cell writes that follow go to the currently
                    // selected worksheet.
                    sl.AddWorksheet(worksheetName);
                    int currentColumn = 1;

                    SpreadsheetLight.SLStyle style = sl.CreateStyle();
                    // With a solid pattern, Excel shows the foreground colour, so header cells
                    // appear sky blue.
                    style.Fill.SetPattern(PatternValues.Solid, Color.SkyBlue, Color.DarkSalmon);
                    style.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    // currentColumn ends one past the last header, which is where the parameter
                    // columns begin.
                    foreach (string name in headerNames)
                    {
                        sl.SetCellValue(1, currentColumn, name);
                        sl.SetCellStyle(1, currentColumn, style);
                        currentColumn += 1;
                    }

                    // Parameter names become extra header columns. If the file is missing or the
                    // query fails, the exception is swallowed and the sheet simply has no
                    // parameter columns.
                    var parameterNames = new List<string>();
                    if (File.Exists(_addressOfBases + @"\Parameters.sqlite3"))
                    {
                        try
                        {
                            parameterNames = SQLiteMethods.ReturnList(
                                "Data Source=" + _addressOfBases + @"\Parameters.sqlite3",
                                "SELECT * FROM Parameters",
                                "parameter");
                        }
                        catch (Exception) { }
                    }

                    Dictionary<string, int> columnNameIndex = new Dictionary<string, int>();

                    foreach (var par in parameterNames)
                    {
                        sl.SetCellValue(1, currentColumn, par);
                        sl.SetCellStyle(1, currentColumn, style);
                        // columnNameIndex maps each parameter name to its column for the row fill
                        // below. A duplicate name makes Dictionary.Add throw.
                        columnNameIndex.Add(par, currentColumn);
                        currentColumn += 1;
                    }

                    // Loads every device parameter row once. The rows are matched against each
                    // item below, and a read failure leaves the list empty.
                    var parameters = new List<GalririoItemParameter>();
                    if (File.Exists(_addressOfBases + @"\Parameters.sqlite3"))
                    {
                        try
                        {
                            parameters = SQLiteMethods.ReturnGalririoItemParameters(
                                "Data Source=" + _addressOfBases + @"\Parameters.sqlite3",
                                "SELECT * FROM Devices");
                        }
                        catch (Exception) { }
                    }

                    int currentRow = 2;

                    SpreadsheetLight.SLStyle borderStyle = sl.CreateStyle();
                    borderStyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    int intCounter = 1;
                    // The detail sheet walks the ungrouped source in its given order, so the same
                    // model can appear on several rows here but only once on the Sum sheet.
                    foreach (GalririoItem avcmItem in source)
                    {
                        sl.SetCellValue(currentRow, 1, avcmItem.Type);
                        // A running row number padded to five digits, so 1 becomes "00001" and 42
                        // becomes "00042".
                        sl.SetCellValue(currentRow, 2, intCounter.ToString("D5"));
                        sl.SetCellValue(currentRow, 3, avcmItem.Sysname);
                        // Only the written manufacturer is alias-replaced. The parameter match
                        // below still compares against the item's original manufacturer.
                        sl.SetCellValue(currentRow, 4, ReplaceManufacturer(avcmItem.Manufacturer, aliases));
                        sl.SetCellValue(currentRow, 5, avcmItem.Model);
                        sl.SetCellValue(currentRow, 6, avcmItem.Description);
                        sl.SetCellValue(currentRow, 7, avcmItem.Quantity);
                        sl.SetCellValue(currentRow, 8, avcmItem.Location);
                        sl.SetCellValue(currentRow, 9, avcmItem.Power);
                        sl.SetCellValue(currentRow, 10, avcmItem.IP);

                        // Scans all parameter rows for each item and writes a value only when
                        // Manufacturer and Model match exactly, case-sensitively, and
                        // ParameterForeign names one of the parameter columns. When several rows
                        // hit the same column, the last one wins.
                        foreach (GalririoItemParameter par in parameters)
                        {
                            if (par.Manufacturer == avcmItem.Manufacturer && par.Model == avcmItem.Model && columnNameIndex.ContainsKey(par.ParameterForeign))
                            {
                                sl.SetCellValue(currentRow, columnNameIndex[par.ParameterForeign], par.Value);
                            }
                        }

                        for (var i = 0; i < currentColumn; i++)
                            sl.SetCellStyle(currentRow, i, borderStyle);

                        currentRow += 1;
                        intCounter += 1;
                    }

                    // currentColumn is one past the last used column at this point, so the autofit
                    // range includes that extra column.
                    sl.AutoFitColumn(1, currentColumn);

                    // The summary sheet has five fixed headers that reuse the header style,
                    // whatever headerNames holds.
                    sl.AddWorksheet("Sum");
                    sl.SelectWorksheet("Sum");
                    sl.SetCellValue(1, 1, "Type");
                    sl.SetCellStyle(1, 1, style);
                    sl.SetCellValue(1, 2, "Manufacturer");
                    sl.SetCellStyle(1, 2, style);
                    sl.SetCellValue(1, 3, "Model");
                    sl.SetCellStyle(1, 3, style);
                    sl.SetCellValue(1, 4, "Description");
                    sl.SetCellStyle(1, 4, style);
                    sl.SetCellValue(1, 5, "Quantity");
                    sl.SetCellStyle(1, 5, style);
                    currentRow = 2;
                    foreach (var item in galririoItemsSc)
                    {
                        sl.SetCellValue(currentRow, 1, item.Type);
                        sl.SetCellValue(currentRow, 2, item.Manufacturer);
                        sl.SetCellValue(currentRow, 3, item.Model);
                        sl.SetCellValue(currentRow, 4, item.Description);
                        sl.SetCellValue(currentRow, 5, item.Quantity);
                        sl.SetCellStyle(currentRow, 1, borderStyle);
                        sl.SetCellStyle(currentRow, 2, borderStyle);
                        sl.SetCellStyle(currentRow, 3, borderStyle);
                        sl.SetCellStyle(currentRow, 4, borderStyle);
                        sl.SetCellStyle(currentRow, 5, borderStyle);
                        currentRow++;
                    }
                    // Only the first four summary columns are autofitted, and Quantity keeps its
                    // default width.
                    sl.AutoFitColumn(1, 4);


                    // Reselects the main sheet before saving so it, rather than "Sum", is the
                    // selected sheet in the saved file.
                    sl.SelectWorksheet(worksheetName);
                    // Save errors are not caught in this method and propagate to the caller, and
                    // the confirmation box only appears after a successful SaveAs.
                    sl.SaveAs(saveFileDialog.FileName);
                    System.Windows.Forms.MessageBox.Show("File successfully saved!");
                }
            }
        }

        /// <summary>
        /// Writes one row per coordinate record across 18 fixed columns. Device fields come from
        /// the record's Item, and placement fields come from the record itself. Unlike the other
        /// exports, everything runs inside a try block, so any failure, including a failed save, is
        /// shown as a message box instead of propagating.
        /// </summary>
        public static void ExportCoordinatesSpreadSheet(List<GalririoItemCoordinates> source, List<string> headerNames, string worksheetName)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Excel file (*.xlsx)|*.xlsx",
                    InitialDirectory = @"C:\"
                };

                if (saveFileDialog.ShowDialog() ?? false)
                {
                    using (SpreadsheetLight.SLDocument sl = new SpreadsheetLight.SLDocument())
                    {
                        sl.AddWorksheet(worksheetName);
                        int currentColumn = 1;

                        SpreadsheetLight.SLStyle style = sl.CreateStyle();
                        style.Fill.SetPattern(PatternValues.Solid, Color.SkyBlue, Color.DarkSalmon);
                        style.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                        style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                        style.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                        style.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                        foreach (string name in headerNames)
                        {
                            sl.SetCellValue(1, currentColumn, name);
                            sl.SetCellStyle(1, currentColumn, style);
                            currentColumn += 1;
                        }


                        var parameterNames = new List<string>();
                        

                        int currentRow = 2;

                        SpreadsheetLight.SLStyle borderStyle = sl.CreateStyle();
                        borderStyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                        borderStyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                        borderStyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                        borderStyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                        int intCounter = 1;
                        foreach (GalririoItemCoordinates item in source)
                        {
                            sl.SetCellValue(currentRow, 1, item.Item.Type);
                            sl.SetCellValue(currentRow, 2, intCounter.ToString("D5"));
                            sl.SetCellValue(currentRow, 3, item.Item.Sysname);
                            sl.SetCellValue(currentRow, 4, item.Item.Manufacturer);
                            sl.SetCellValue(currentRow, 5, item.Item.Model);
                            sl.SetCellValue(currentRow, 6, item.Item.Description);
                            // Filters are joined with a comma and a space, so ["A", "B"] becomes
                            // "A, B".
                            sl.SetCellValue(currentRow, 7, string.Join(", ", item.Filters));
                            sl.SetCellValue(currentRow, 8, item.X);
                            sl.SetCellValue(currentRow, 9, item.Y);
                            sl.SetCellValue(currentRow, 10, item.Item.Location);
                            sl.SetCellValue(currentRow, 11, item.BlockWidth);
                            sl.SetCellValue(currentRow, 12, item.PanelWidth);
                            // Connector names and distances are joined with "----", and a null
                            // list becomes an empty cell. Distances [150, 200] become
                            // "150----200", with each double formatted by the current culture.
                            sl.SetCellValue(currentRow, 13, string.Join("----", item?.ConnectorsIn ?? new List<string>()));
                            sl.SetCellValue(currentRow, 14, string.Join("----", item?.ConnectorsInDistances ?? new List<double>()));
                            sl.SetCellValue(currentRow, 15, string.Join("----", item?.ConnectorsOut ?? new List<string>()));
                            sl.SetCellValue(currentRow, 16, string.Join("----", item?.ConnectorsOutDistances ?? new List<double>()));
                            // The sheet stores one less than the record's BlockHeight. For
                            // example, 5 is written as 4.
                            sl.SetCellValue(currentRow, 17, item.BlockHeight - 1d);
                            sl.SetCellValue(currentRow, 18, item.Item.Note);


                            for (var i = 0; i < currentColumn; i++)
                                sl.SetCellStyle(currentRow, i, borderStyle);

                            currentRow += 1;
                            intCounter += 1;
                        }

                        sl.AutoFitColumn(1, currentColumn);

                        sl.SelectWorksheet(worksheetName);
                        sl.SaveAs(saveFileDialog.FileName);
                        System.Windows.Forms.MessageBox.Show("File successfully saved!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception message. The user gets no file and no confirmation.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per cable across 13 fixed columns: the cable number, five columns for the
        /// output end (sysname, connector, description, model, location), five matching columns for
        /// the input end, then cable type and length. headerNames should follow that order. Nothing
        /// here catches errors.
        /// </summary>
        public static void ExportCableListSpreadSheet(List<GalririoCable> source, List<string> headerNames, string worksheetName)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel file (*.xlsx)|*.xlsx",
                InitialDirectory = @"C:\"
            };

            if (saveFileDialog.ShowDialog() ?? false)
            {
                using (SpreadsheetLight.SLDocument sl = new SpreadsheetLight.SLDocument())
                {
                    sl.AddWorksheet(worksheetName);
                    int currentColumn = 1;

                    SpreadsheetLight.SLStyle style = sl.CreateStyle();
                    style.Fill.SetPattern(PatternValues.Solid, Color.SkyBlue, Color.DarkSalmon);
                    style.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    style.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    foreach (string name in headerNames)
                    {
                        sl.SetCellValue(1, currentColumn, name);
                        sl.SetCellStyle(1, currentColumn, style);
                        currentColumn += 1;
                    }
                    
                    int currentRow = 2;

                    SpreadsheetLight.SLStyle borderStyle = sl.CreateStyle();
                    borderStyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    borderStyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    int intCounter = 1;
                    foreach (GalririoCable cable in source)
                    {
                        sl.SetCellValue(currentRow, 1, cable.CableNumber);
                        sl.SetCellValue(currentRow, 2, cable.SysnameOut);
                        sl.SetCellValue(currentRow, 3, cable.ConnectorOut);
                        sl.SetCellValue(currentRow, 4, cable.DescriptionOut);
                        sl.SetCellValue(currentRow, 5, cable.ModelOut);
                        sl.SetCellValue(currentRow, 6, cable.LocationOut);
                        sl.SetCellValue(currentRow, 7, cable.SysnameIn);
                        sl.SetCellValue(currentRow, 8, cable.ConnectorIn);
                        sl.SetCellValue(currentRow, 9, cable.DescriptionIn);
                        sl.SetCellValue(currentRow, 10, cable.ModelIn);
                        sl.SetCellValue(currentRow, 11, cable.LocationIn);
                        sl.SetCellValue(currentRow, 12, cable.CableType);
                        sl.SetCellValue(currentRow, 13, cable.CableLength);

                        for (var i = 0; i < currentColumn; i++)
                            sl.SetCellStyle(currentRow, i, borderStyle);

                        currentRow += 1;
                        intCounter += 1;
                    }

                    // Autofits every used column plus the one past it, and then applies a second
                    // autofit to the first four columns.
                    sl.AutoFitColumn(1, currentColumn);

                    sl.AutoFitColumn(1, 4);

                    sl.SelectWorksheet(worksheetName);
                    sl.SaveAs(saveFileDialog.FileName);
                    System.Windows.Forms.MessageBox.Show("File successfully saved!");
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain holder for a model with its quantity and state, all kept as text.
    /// </summary>
    public class ExcelItem
    {
        public string Model { get; set; }
        public string Quantity { get; set; }
        public string State { get; set; }
    }

    /// <summary>
    /// Plain holder pairing a system name with a model.
    /// </summary>
    public class DrawingDevice
    {
        public string Sysname { get; set; }
        public string Model { get; set; }
    }
}
