/*
 * Compares a spreadsheet equipment list with the devices on the active page of a running Visio
 * instance. GetExcelItems first counts the drawing devices per "manufacturer model" string. It
 * then reads the spreadsheet from row 2, normalising manufacturer names through aliases and
 * checking each full row against the parts table. Two passes over the drawing counts then set each
 * row's final state. The view model holds the resulting collection, so constructing it with a path
 * or calling ExcelItemUpdate rebuilds everything from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Visio;
using SpreadsheetLight;

using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CYROTRO.Additional;

namespace CYROTRO.Excel
{
   public class ExcelItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ProgID passed to GetActiveObject, which attaches to an already running Visio instance
        /// rather than starting one.
        /// </summary>
        const string VisioAppID = "visio.application";

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        ObservableCollection<ExcelItem> excelItems = new ObservableCollection<ExcelItem>();

        public ObservableCollection<ExcelItem> ExcelItems
        {
            get { return excelItems; }
            // ExcelItemUpdate swaps in a whole new collection, and this notification is how a
            // bound view learns of the swap.
            set
            {
                excelItems = value;
                OnPropertyChanged("ExcelItems");
            }
        }
        public ExcelItemViewModel(string file)
        {

            ExcelItems = GetExcelItems(file);
        }
        public ExcelItemViewModel()
        {
            // Инициализируем ExcelItems пустой коллекцией, чтобы избежать null
            ExcelItems = new ObservableCollection<ExcelItem>();
        }
        public void ExcelItemUpdate(string file)
        {
            ExcelItems = GetExcelItems(file);
        }
        
        /// <summary>
        /// Counts drawing devices per Model string. The Sysname of the device that first introduces
        /// a model is remembered, and a later device carrying one of those remembered Sysnames is
        /// not counted.
        /// </summary>
        static Dictionary<string, int> GetQuantityDict(List<DrawingDevice> list)
        {
            Dictionary<string, int> quantityDict = new Dictionary<string, int>();
            List<string> sysnames = new List<string>();

            foreach (var device in list)
            {
                if (!quantityDict.ContainsKey(device.Model) && !sysnames.Contains(device.Sysname))
                {
                    quantityDict[device.Model] = 1;
                    sysnames.Add(device.Sysname);
                }
                else if (quantityDict.ContainsKey(device.Model) && !sysnames.Contains(device.Sysname))
                {
                    quantityDict[device.Model] += 1;
                }
            }
            return quantityDict;
        }

        /// <summary>
        /// GetActiveObject throws a COMException when no Visio instance is running, so
        /// GetExcelItems fails before reading the spreadsheet.
        /// </summary>
        static Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            Microsoft.Office.Interop.Visio.Application app;

            object obj_app = System.Runtime.InteropServices.Marshal.GetActiveObject(VisioAppID);
            app = (Microsoft.Office.Interop.Visio.Application)obj_app;

            return app;
        }

        /// <summary>
        /// Reads alias pairs from a fixed shared SQLite path. A missing ManufacturerAliases table
        /// gives an empty list, and NormalizeModel then returns every model unchanged.
        /// UseAsDefaultExport is true only for a stored value of exactly 1.
        /// </summary>
        public static List<ManufacturerAlias> LoadManufacturerAliases()
        {
            var aliases = new List<ManufacturerAlias>();
            string dbPath = "C:\\Users\\Public\\SharedLibrary\\Parameters.sqlite3";
            string connectionString = $"Data Source={dbPath};Version=3;";

            using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                connection.Open();

                // Проверяем существование таблицы
                string checkTableQuery = "SELECT name FROM sqlite_master WHERE type='table' AND name='ManufacturerAliases';";
                using (var checkCommand = new System.Data.SQLite.SQLiteCommand(checkTableQuery, connection))
                {
                    object tableExists = checkCommand.ExecuteScalar();
                    if (tableExists == null)
                    {
                        // Таблица не существует, возвращаем пустой список
                        return aliases;
                    }
                }

                // Загружаем данные из таблицы
                string query = "SELECT Name1, Name2, UseAsDefaultExport FROM ManufacturerAliases";
                using (var command = new System.Data.SQLite.SQLiteCommand(query, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        aliases.Add(new ManufacturerAlias
                        {
                            Name1 = reader.GetString(0),
                            Name2 = reader.GetString(1),
                            UseAsDefaultExport = reader.GetInt32(2) == 1
                        });
                    }
                }
            }

            return aliases;
        }

        // Метод для замены Name2 в модели на Name1
        public static string NormalizeModel(string fullModel, List<ManufacturerAlias> aliases)
        {
            // Null, empty or whitespace input is returned as is.
            if (string.IsNullOrWhiteSpace(fullModel))
                return fullModel;

            // Сортируем aliases по длине Name2 по убыванию, чтобы сначала искать более длинные (например, чтобы избежать частичных совпадений)
            foreach (var alias in aliases.OrderByDescending(a => a.Name2.Length))
            {
                // Проверяем, начинается ли модель с Name2 (с учетом возможных пробелов) или равна ему
                if (fullModel.StartsWith(alias.Name2 + " ", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(fullModel, alias.Name2, StringComparison.OrdinalIgnoreCase))
                {
                    // Заменяем Name2 на Name1, сохраняя остаток строки
                    string remainder = fullModel.Length > alias.Name2.Length ? fullModel.Substring(alias.Name2.Length).TrimStart() : string.Empty;
                    // Example: with Name1 "ABC" and Name2 "ABC Co", "abc co X-10" matches
                    // case-insensitively, the remainder is "X-10" and the result is "ABC X-10".
                    // "ABC Cola X-10" does not match, because Name2 must be followed by a space or
                    // end the string.
                    return alias.Name1 + (string.IsNullOrEmpty(remainder) ? "" : " " + remainder);
                }
            }

            // Если совпадение не найдено, возвращаем оригинальную модель
            return fullModel;
        }

        public static ObservableCollection<ExcelItem> GetExcelItems(string filePath)
        {
            Microsoft.Office.Interop.Visio.Application visioApp = m_getVisio();

            var excelItems = new ObservableCollection<ExcelItem>();

            var drawingDevices = new List<DrawingDevice>();

            // Drawing keys are built as Manufacturer, space, Model, the same shape spreadsheet
            // rows get from columns 1 and 2. All later matching is by exact string equality, and
            // drawing keys are not passed through NormalizeModel. A device whose reading throws is
            // skipped.
            var galririo_items = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(visioApp.ActivePage);

            foreach (var item in galririo_items)
            {
                try
                {
                    DrawingDevice device = new DrawingDevice();
                    device.Sysname = item.Sysname;
                    device.Model = item.Manufacturer + " " + item.Model;
                    drawingDevices.Add(device);
                }
                catch (Exception) { }
            }

            SLDocument slDocument = new SLDocument(filePath);

            Dictionary<string, int> quantityDict = GetQuantityDict(drawingDevices);

            var aliases = LoadManufacturerAliases();

            var stats = slDocument.GetWorksheetStatistics();
            // Row 1 is skipped as a header, and columns 1 to 3 are read as text up to the last
            // used row.
            for (int i = 2; i <= stats.EndRowIndex; i++)
            {
                // An exception anywhere in a row drops that row and the loop moves on. Empty
                // columns 2 and 3 give a Kit row; empty column 2 with a filled column 3 gives
                // Additional to Kit. Both get an empty Quantity and only the column-1 text as
                // Model.
                try
                {
                    ExcelItem item = new ExcelItem();
                    if (string.IsNullOrEmpty(slDocument.GetCellValueAsString(i, 2)) && string.IsNullOrEmpty(slDocument.GetCellValueAsString(i, 3)))
                    {
                        item.Model = slDocument.GetCellValueAsString(i, 1);
                        item.State = "Kit";
                        item.Quantity = "";
                        excelItems.Add(item);
                    }
                    else if (string.IsNullOrEmpty(slDocument.GetCellValueAsString(i, 2)) && !string.IsNullOrEmpty(slDocument.GetCellValueAsString(i, 3)))
                    {
                        item.Model = slDocument.GetCellValueAsString(i, 1);
                        item.State = "Additional to Kit";
                        item.Quantity = "";
                        excelItems.Add(item);
                    }
                    else
                    {
                        item.Model = slDocument.GetCellValueAsString(i, 1) + " " + slDocument.GetCellValueAsString(i, 2);
                        item.Model = NormalizeModel(item.Model, aliases); // Применяем нормализацию
                        item.Quantity = slDocument.GetCellValueAsString(i, 3);
                        // The manufacturer is the first space-separated word of the normalised
                        // model, and the rest is rejoined as the model. When normalisation leaves
                        // a single word, GetRange(1, 0) yields an empty model.
                        string manufacturer = item.Model.Split(' ').ElementAt(0);
                        List<string> model_list = item.Model.Split(' ').ToList().GetRange(1, item.Model.Split(' ').Length - 1);
                        string model = string.Join(" ", model_list);
                        // Single quotes are doubled so the values stay inside the SQL string
                        // literals, and both sides are compared in upper case.
                        string sql_query = string.Format("SELECT COUNT(1) FROM Full_Table WHERE UPPER(Manufacturer) = '{0}' AND UPPER(Model) = '{1}'", manufacturer.ToUpper().Replace("'", "''"), model.ToUpper().Replace("'", "''"));
                        string resultString = SQLite.SQLiteMethods.GetInfoSQLite(manufacturer, sql_query);
                        // A result of "0" or an empty string marks the row Not In Database. Other
                        // rows are added with no State, for the passes below to set.
                        if (resultString == "0" || resultString == "")
                        {
                            item.State = "Not In Database";
                            excelItems.Add(item);
                            continue;
                        }
                        else
                        {
                            excelItems.Add(item);
                        }
                    }
                }
                catch (Exception) { }
            }

            // The pairs are taken in dictionary enumeration order; nothing sorts them.
            var quantityList = quantityDict.ToList();

            int remaining;
            // For each drawing model, remaining starts at its drawing count and each matching row's
            // Quantity is subtracted in collection order. A row becomes OK if the remainder stays
            // non-negative. Example: count 3 with rows of 2 and 2 gives 3-2=1, marking the first
            // row OK. Then 1-2=-1 leaves the second row unchanged, and later rows are skipped
            // because remaining is negative. A Quantity that is not a whole number, an empty cell
            // among them, counts as 0 here and in the totals below.
            foreach (var pair in quantityList)
            {
                remaining = pair.Value;

                foreach (var item in excelItems)
                {
                    if (item.Model == pair.Key && remaining >= 0)
                    {
                        remaining -= int.TryParse(item.Quantity, out int quantity) ? quantity : 0;
                        if (remaining >= 0)
                            item.State = "OK";
                    }

                }
            }

            int excelInt;
            int visioInt;
            // When the spreadsheet total for a drawing model is below its drawing count, every row
            // of that model becomes More than in Excel, overriding OK. Example: count 3 with one
            // row of 2 is OK after the first pass, then 2<3 relabels it. Drawing models with no
            // spreadsheet row change nothing, and rows whose model is not on the drawing keep
            // their earlier state.
            foreach (var kv in quantityDict)
            {
                excelInt = excelItems.Where(x => x.Model == kv.Key).Sum(x => int.TryParse(x.Quantity, out int quantity) ? quantity : 0);
                visioInt = quantityDict[kv.Key];
                if (excelInt < visioInt)
                {
                    foreach (var item in excelItems)
                    {
                        if (item.Model == kv.Key)
                        {
                            item.State = "More than in Excel";
                        }
                    }
                }
            }

            // Rows keep their spreadsheet order.
            return excelItems;
        }
    }
}
