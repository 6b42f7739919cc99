/*
 * Lets the user pick an .xlsx path, then builds one worksheet with three fixed header columns
 * (Sysname, Manufacturer, Model) followed by one column per name in the Parameters table of
 * GalririoParameters.sqlite3 under drawingFilepath. That database file, its Parameters table and
 * its Devices table are created first if absent. Each entry of attributeItems becomes one row from
 * row 2, and stored Devices rows with the same sysname whose parameter is a known header fill the
 * matching column. Nothing is written unless the dialog returns true, and a failure while reading
 * Devices shows its message and returns before saving.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CYROTRO.Attributes.Excel
{
    public static class ProjectAttributesExcel
    {
        public static void ExportToExcelProjectAttributes(List<Classes.ProjectAttributeItem> attributeItems, string drawingFilepath)
        {
            // This is the WPF-side dialog, whose ShowDialog returns a nullable bool, hence the
            // comparison with true; Cancel or closing the dialog skips the whole export.
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
            fileDialog.InitialDirectory = @"C:\";
            List<string> columnsNames = new List<string>();
            columnsNames.Add("Sysname");
            columnsNames.Add("Manufacturer");
            columnsNames.Add("Model");
            if (fileDialog.ShowDialog() == true)
            {
                using (SLDocument sl = new SLDocument())
                {
                    sl.RenameWorksheet("Sheet1", "Project Attributes");
                    // startingPlace is the next free 1-based column: it is 4 after the fixed
                    // headers and 4 + N after N parameter headers, so it ends one past the last
                    // used column.
                    int startingPlace = 1;
                    SLStyle headerStyle = sl.CreateStyle();
                    headerStyle.Fill.SetPattern(PatternValues.Solid, System.Drawing.Color.SkyBlue, System.Drawing.Color.DarkSalmon);
                    headerStyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    headerStyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    headerStyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    headerStyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;

                    foreach (string item in columnsNames)
                    {
                        sl.SetCellValue(1, startingPlace, item);
                        sl.SetCellStyle(1, startingPlace, headerStyle);
                        startingPlace++;
                    }

                    // The database file and both tables are ensured before Parameters is read, so
                    // the header loop below has a table to query even for a new drawing folder.
                    if (!System.IO.File.Exists(drawingFilepath + "\\GalririoParameters.sqlite3"))
                    {
                        System.Data.SQLite.SQLiteConnection.CreateFile(drawingFilepath + "\\GalririoParameters.sqlite3");
                    }
                    SQLite.SQLiteMethods.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", @"CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
                    SQLite.SQLiteMethods.RunQuery("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", @"CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, sysname STRING, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
                    List<string> parameters = SQLite.SQLiteMethods.ReturnList("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
                    // Maps each parameter name to its header column, e.g. the first parameter goes
                    // to column 4; Add throws on a repeated name, so parameter names must be
                    // unique in the table.
                    Dictionary<string, int> columnNumber = new Dictionary<string, int>();
                    foreach (string parameter in parameters)
                    {
                        sl.SetCellValue(1, startingPlace, parameter);
                        sl.SetCellStyle(1, startingPlace, headerStyle);
                        columnNumber.Add(parameter, startingPlace);
                        startingPlace++;
                    }

                    List<Classes.ProjectAttribute> ProjectParameters = new List<Classes.ProjectAttribute>();
                    if (System.IO.File.Exists(drawingFilepath + "\\GalririoParameters.sqlite3"))
                    {
                        try
                        {
                            ProjectParameters = SQLite.SQLiteMethods.ReturnProjectAttributes("Data Source=" + drawingFilepath + "\\GalririoParameters.sqlite3", @"SELECT * FROM Devices");
                        }
                        catch (Exception ex)
                        {
                            // Returning here skips SaveAs, so no file is written; the using block
                            // still disposes the workbook.
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }

                    int row = 2;
                    SLStyle dataStyle = sl.CreateStyle();
                    dataStyle.Border.LeftBorder.BorderStyle = BorderStyleValues.Thin;
                    dataStyle.Border.RightBorder.BorderStyle = BorderStyleValues.Thin;
                    dataStyle.Border.TopBorder.BorderStyle = BorderStyleValues.Thin;
                    dataStyle.Border.BottomBorder.BorderStyle = BorderStyleValues.Thin;
                    foreach (Attributes.Classes.ProjectAttributeItem attributeItem in attributeItems)
                    {
                        sl.SetCellValue(row, 1, attributeItem.Sysname);
                        sl.SetCellValue(row, 2, attributeItem.Manufacturer);
                        sl.SetCellValue(row, 3, attributeItem.Model);
                        // Every stored attribute is scanned for every item; if several Devices
                        // rows share a sysname and parameter, the last one scanned ends up in the
                        // cell because each write overwrites the previous one.
                        foreach (Attributes.Classes.ProjectAttribute attribute in ProjectParameters)
                        {
                            if (attribute.Sysname == attributeItem.Sysname && columnNumber.ContainsKey(attribute.ParameterForeign))
                            {
                                sl.SetCellValue(row, columnNumber[attribute.ParameterForeign], attribute.Value);
                            }
                        }
                        // The loop stops at startingPlace - 1, the last header column; with two
                        // parameters startingPlace is 6, so columns up to 5 get the bordered
                        // style.
                        for (int l = 0; l < startingPlace; l++)
                        {
                            sl.SetCellStyle(row, l, dataStyle);
                        }
                        row += 1;
                    }
                    // Fits columns 1 through startingPlace, which reaches one column past the last
                    // header.
                    sl.AutoFitColumn(1, startingPlace);
                    sl.SaveAs(fileDialog.FileName);
                    MessageBox.Show("File successfully saved!");
                }
            }
        }
    }
}
