// Small replacement for the SpreadsheetLight library, written from its callers; the .xlsx work goes through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    /// <summary>
    /// A workbook kept in memory (ordered sheets of cells keyed by row and column) and written whole on SaveAs.
    /// Opening an existing file reads its cell values only.
    /// </summary>
    public class SLDocument : IDisposable
    {
        private const int MaxRow = 1048576, MaxColumn = 16384;

        private sealed class SheetModel
        {
            internal string Name;
            internal readonly SortedDictionary<int, SortedDictionary<int, CellModel>> Rows = new SortedDictionary<int, SortedDictionary<int, CellModel>>();
            internal readonly SortedDictionary<int, double> Widths = new SortedDictionary<int, double>();
        }

        private sealed class CellModel
        {
            internal string Text;      // null: no value (a styled empty cell)
            internal bool IsNumber;    // Text then holds the number in invariant form
            internal StyleKey Style;
        }

        private readonly List<SheetModel> _sheets = new List<SheetModel>();
        private int _selected;

        /// <summary>A new workbook with one selected sheet, "Sheet1".</summary>
        public SLDocument()
        {
            _sheets.Add(new SheetModel { Name = "Sheet1" });
        }

        /// <summary>Opens an existing .xlsx (read-only, values only); the first sheet is selected.</summary>
        public SLDocument(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var doc = SpreadsheetDocument.Open(stream, false))
            {
                WorkbookPart wbPart = doc.WorkbookPart;
                SharedStringTable sst = wbPart.SharedStringTablePart != null ? wbPart.SharedStringTablePart.SharedStringTable : null;
                List<OpenXmlElement> shared = sst != null ? sst.ChildElements.ToList() : new List<OpenXmlElement>();
                // Only cell values reach the model. Column widths, styles and formulas in the file
                // are not read, so SaveAs after opening writes a workbook without them, whereas
                // SpreadsheetLight keeps them when it opens a file.
                foreach (Sheet sheet in wbPart.Workbook.Sheets.Elements<Sheet>())
                {
                    var model = new SheetModel { Name = sheet.Name };
                    _sheets.Add(model);
                    var wsPart = sheet.Id != null ? wbPart.GetPartById(sheet.Id) as WorksheetPart : null;
                    SheetData data = wsPart != null ? wsPart.Worksheet.GetFirstChild<SheetData>() : null;
                    if (data != null)
                        ReadSheetData(data, shared, model);
                }
            }
            if (_sheets.Count == 0)
                _sheets.Add(new SheetModel { Name = "Sheet1" });
        }

        private static void ReadSheetData(SheetData data, List<OpenXmlElement> shared, SheetModel sheet)
        {
            int rowIndex = 0;
            foreach (Row row in data.Elements<Row>())
            {
                rowIndex = row.RowIndex != null ? (int)row.RowIndex.Value : rowIndex + 1;
                int colIndex = 0;
                foreach (Cell cell in row.Elements<Cell>())
                {
                    int r = rowIndex, c = colIndex + 1;
                    if (cell.CellReference != null)
                        ParseReference(cell.CellReference.Value, ref r, ref c);
                    colIndex = c;
                    bool isNumber;
                    string text = ReadValue(cell, shared, out isNumber);
                    if (text == null || r < 1 || c < 1)
                        continue;
                    CellModel model = Put(sheet, r, c);
                    model.Text = text;
                    model.IsNumber = isNumber;
                }
            }
        }

        private static string ReadValue(Cell cell, List<OpenXmlElement> shared, out bool isNumber)
        {
            isNumber = false;
            string raw = cell.CellValue != null ? cell.CellValue.Text : null;
            CellValues type = cell.DataType != null ? cell.DataType.Value : CellValues.Number;
            switch (type)
            {
                case CellValues.SharedString:
                    int index;
                    if (raw != null && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out index)
                        && index >= 0 && index < shared.Count)
                        return ItemText(shared[index]);
                    return null;
                case CellValues.InlineString:
                    return cell.InlineString != null ? ItemText(cell.InlineString) : raw;
                case CellValues.Boolean:
                    return raw == null ? null : (raw.Trim() == "1" || raw.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? "TRUE" : "FALSE");
                case CellValues.Number:
                    double d;
                    if (raw != null && double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        isNumber = true;
                        return d.ToString("R", CultureInfo.InvariantCulture);
                    }
                    return raw;
                default:
                    return raw;
            }
        }

        // Text of a shared-string item or inline string: plain text or the concatenated rich-text runs.
        private static string ItemText(OpenXmlElement item)
        {
            var sb = new StringBuilder();
            foreach (OpenXmlElement child in item.ChildElements)
            {
                if (child is Text)
                    sb.Append(((Text)child).Text);
                else if (child is Run && ((Run)child).Text != null)
                    sb.Append(((Run)child).Text.Text);
            }
            return sb.ToString();
        }

        private static void ParseReference(string reference, ref int row, ref int col)
        {
            int c = 0, r = 0, i = 0;
            while (i < reference.Length && char.IsLetter(reference[i]))
                c = c * 26 + (char.ToUpperInvariant(reference[i++]) - 'A' + 1);
            while (i < reference.Length && char.IsDigit(reference[i]))
                r = r * 10 + (reference[i++] - '0');
            if (c > 0) col = c;
            if (r > 0) row = r;
        }

        private static string ColumnName(int col)
        {
            string name = "";
            for (; col > 0; col = (col - 1) / 26)
                name = (char)('A' + (col - 1) % 26) + name;
            return name;
        }

        private SheetModel Current { get { return _sheets[_selected]; } }

        private static CellModel Put(SheetModel sheet, int row, int col)
        {
            SortedDictionary<int, CellModel> cells;
            if (!sheet.Rows.TryGetValue(row, out cells))
                sheet.Rows[row] = cells = new SortedDictionary<int, CellModel>();
            CellModel cell;
            if (!cells.TryGetValue(col, out cell))
                cells[col] = cell = new CellModel();
            return cell;
        }

        private static bool InRange(int row, int col)
        {
            return row >= 1 && col >= 1 && row <= MaxRow && col <= MaxColumn;
        }

        private int IndexOf(string name)
        {
            return _sheets.FindIndex(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsFreeName(string name)
        {
            return !(string.IsNullOrWhiteSpace(name) || name.Length > 31 || name.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                || name.StartsWith("'") || name.EndsWith("'") || IndexOf(name) >= 0);
        }

        /// <summary>Adds a sheet at the end and selects it; false if the name is taken or not a valid sheet name.</summary>
        public bool AddWorksheet(string name)
        {
            if (!IsFreeName(name))
                return false;
            _sheets.Add(new SheetModel { Name = name });
            _selected = _sheets.Count - 1;
            return true;
        }

        /// <summary>Renames a sheet in its place; false if it is not there, or the new name is taken or not a valid sheet name.</summary>
        public bool RenameWorksheet(string existingName, string newName)
        {
            int index = existingName == null ? -1 : IndexOf(existingName);
            if (index < 0 || !IsFreeName(newName))
                return false;
            _sheets[index].Name = newName;
            return true;
        }

        public bool SelectWorksheet(string name)
        {
            int index = name == null ? -1 : IndexOf(name);
            if (index < 0)
                return false;
            _selected = index;
            return true;
        }

        public SLStyle CreateStyle()
        {
            return new SLStyle();
        }

        /// <summary>Applies a snapshot of the style to one cell; false (no exception) for indices out of range.</summary>
        public bool SetCellStyle(int row, int col, SLStyle style)
        {
            if (!InRange(row, col) || style == null)
                return false;
            Put(Current, row, col).Style = style.ToKey();
            return true;
        }

        public bool SetCellValue(int row, int col, string value)
        {
            if (!InRange(row, col))
                return false;
            CellModel cell = Put(Current, row, col);
            cell.Text = value ?? "";
            cell.IsNumber = false;
            return true;
        }

        public bool SetCellValue(int row, int col, double value)
        {
            if (!InRange(row, col))
                return false;
            CellModel cell = Put(Current, row, col);
            cell.Text = value.ToString("R", CultureInfo.InvariantCulture);
            cell.IsNumber = !double.IsNaN(value) && !double.IsInfinity(value);
            return true;
        }

        /// <summary>The cell's value as text; "" when the cell is empty or absent.</summary>
        public string GetCellValueAsString(int row, int col)
        {
            SortedDictionary<int, CellModel> cells;
            CellModel cell;
            if (Current.Rows.TryGetValue(row, out cells) && cells.TryGetValue(col, out cell) && cell.Text != null)
                return cell.Text;
            return "";
        }

        public SLWorksheetStatistics GetWorksheetStatistics()
        {
            int endRow = 0, endCol = 0;
            foreach (KeyValuePair<int, SortedDictionary<int, CellModel>> row in Current.Rows)
            {
                if (row.Value.Count == 0)
                    continue;
                endRow = Math.Max(endRow, row.Key);
                endCol = Math.Max(endCol, row.Value.Keys.Last());
            }
            return new SLWorksheetStatistics(endRow, endCol);
        }

        /// <summary>Sets each column's width from the longest text line in it; columns with no text keep their width.</summary>
        public void AutoFitColumn(int startCol, int endCol)
        {
            var longest = new Dictionary<int, int>();
            foreach (SortedDictionary<int, CellModel> cells in Current.Rows.Values)
                foreach (KeyValuePair<int, CellModel> cell in cells)
                {
                    if (cell.Key < startCol || cell.Key > endCol || string.IsNullOrEmpty(cell.Value.Text))
                        continue;
                    int length = cell.Value.Text.Split('\n').Max(line => line.TrimEnd('\r').Length);
                    int known;
                    if (!longest.TryGetValue(cell.Key, out known) || length > known)
                        longest[cell.Key] = length;
                }
            foreach (KeyValuePair<int, int> column in longest)
                Current.Widths[column.Key] = Math.Min(255, Math.Round(column.Value * 1.1 + 2, 2));
        }

        /// <summary>Writes the whole workbook (sheets in order, values, fills, borders, column widths) to path.</summary>
        public bool SaveAs(string path)
        {
            var styleIndex = new Dictionary<string, uint>();
            Stylesheet stylesheet = BuildStylesheet(styleIndex);
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wbPart = doc.AddWorkbookPart();
                var stylesPart = wbPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = stylesheet;
                var sheets = new Sheets();
                for (int i = 0; i < _sheets.Count; i++)
                {
                    var wsPart = wbPart.AddNewPart<WorksheetPart>();
                    wsPart.Worksheet = BuildWorksheet(_sheets[i], i == _selected, styleIndex);
                    sheets.Append(new Sheet { Name = _sheets[i].Name, SheetId = (uint)(i + 1), Id = wbPart.GetIdOfPart(wsPart) });
                }
                wbPart.Workbook = new Workbook(new BookViews(new WorkbookView { ActiveTab = (uint)_selected }), sheets);
                wbPart.Workbook.Save();
            }
            return true;
        }

        private Stylesheet BuildStylesheet(Dictionary<string, uint> styleIndex)
        {
            var fills = new Fills(
                new Fill(new PatternFill { PatternType = PatternValues.None }),
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
            var borders = new Borders(EmptyBorder());
            var cellFormats = new CellFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });
            var fillIndex = new Dictionary<string, uint>();
            var borderIndex = new Dictionary<string, uint>();

            foreach (SheetModel sheet in _sheets)
                foreach (SortedDictionary<int, CellModel> cells in sheet.Rows.Values)
                    foreach (CellModel cell in cells.Values)
                    {
                        StyleKey key = cell.Style;
                        if (key == null || styleIndex.ContainsKey(key.Id))
                            continue;
                        uint fillId = 0, borderId = 0;
                        if (key.HasFill && !fillIndex.TryGetValue(key.FillId, out fillId))
                        {
                            var pattern = new PatternFill { PatternType = key.Pattern };
                            pattern.Append(new ForegroundColor { Rgb = key.Foreground });
                            pattern.Append(new BackgroundColor { Rgb = key.Background });
                            fills.Append(new Fill(pattern));
                            fillIndex[key.FillId] = fillId = (uint)fills.Count() - 1;
                        }
                        if (key.HasBorder && !borderIndex.TryGetValue(key.BorderId, out borderId))
                        {
                            borders.Append(new Border(Edge(new LeftBorder(), key.Left), Edge(new RightBorder(), key.Right),
                                Edge(new TopBorder(), key.Top), Edge(new BottomBorder(), key.Bottom), new DiagonalBorder()));
                            borderIndex[key.BorderId] = borderId = (uint)borders.Count() - 1;
                        }
                        // Only the fill and border of a style reach the saved format, and every
                        // cell uses the single Calibri 11 font. SpreadsheetLight also writes a
                        // style's font, alignment and number format.
                        cellFormats.Append(new CellFormat
                        {
                            NumberFormatId = 0, FontId = 0, FillId = fillId, BorderId = borderId, FormatId = 0,
                            ApplyFill = key.HasFill ? true : (bool?)null,
                            ApplyBorder = key.HasBorder ? true : (bool?)null
                        });
                        styleIndex[key.Id] = (uint)cellFormats.Count() - 1;
                    }

            fills.Count = (uint)fills.Count();
            borders.Count = (uint)borders.Count();
            cellFormats.Count = (uint)cellFormats.Count();
            return new Stylesheet(
                new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" })) { Count = 1 },
                fills,
                borders,
                new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
                cellFormats,
                new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
        }

        private static Border EmptyBorder()
        {
            return new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder());
        }

        private static T Edge<T>(T edge, BorderStyleValues style) where T : BorderPropertiesType
        {
            if (style != BorderStyleValues.None)
                edge.Style = style;
            return edge;
        }

        private static Worksheet BuildWorksheet(SheetModel sheet, bool selected, Dictionary<string, uint> styleIndex)
        {
            var worksheet = new Worksheet(new SheetViews(new SheetView { WorkbookViewId = 0, TabSelected = selected ? true : (bool?)null }));
            if (sheet.Widths.Count > 0)
            {
                var columns = new Columns();
                foreach (KeyValuePair<int, double> width in sheet.Widths)
                    columns.Append(new Column { Min = (uint)width.Key, Max = (uint)width.Key, Width = width.Value, CustomWidth = true });
                worksheet.Append(columns);
            }
            var data = new SheetData();
            foreach (KeyValuePair<int, SortedDictionary<int, CellModel>> row in sheet.Rows)
            {
                if (row.Value.Count == 0)
                    continue;
                var xmlRow = new Row { RowIndex = (uint)row.Key };
                foreach (KeyValuePair<int, CellModel> entry in row.Value)
                {
                    CellModel model = entry.Value;
                    var cell = new Cell { CellReference = ColumnName(entry.Key) + row.Key.ToString(CultureInfo.InvariantCulture) };
                    if (model.Style != null)
                        cell.StyleIndex = styleIndex[model.Style.Id];
                    if (model.Text != null && model.IsNumber)
                        cell.CellValue = new CellValue(model.Text);
                    else if (model.Text != null)
                    {
                        cell.DataType = CellValues.InlineString;
                        string text = new string(model.Text.Where(XmlConvertIsValid).ToArray());
                        cell.InlineString = new InlineString(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
                    }
                    xmlRow.Append(cell);
                }
                data.Append(xmlRow);
            }
            worksheet.Append(data);
            return worksheet;
        }

        // Characters that XML 1.0 cannot carry are dropped (surrogate pairs are kept).
        private static bool XmlConvertIsValid(char c)
        {
            return c == '\t' || c == '\n' || c == '\r' || (c >= ' ' && c <= '\uFFFD' && c != '\uFFFE');
        }

        /// <summary>Drops the workbook without writing anything.</summary>
        public void CloseWithoutSaving()
        {
            _sheets.Clear();
            _sheets.Add(new SheetModel { Name = "Sheet1" });
            _selected = 0;
        }

        public void Dispose()
        {
            CloseWithoutSaving();
        }
    }
}
