/*
 * Shows the selected items in a data grid and lets the user reorder columns, pick which columns
 * and item types to include, and choose whether to add a header row or sum rows by model. All
 * these choices live in the shared Settings.Default store: the constructor reads them back, and
 * the checkbox handlers and save methods write them. A drag out of the grid collects the current
 * column order and flags, builds the row list (raw or summed), and passes both to Table.DrawTable
 * with the running Visio instance. The export button runs the same collection steps through
 * DrawTable and then closes the window.
 */
using CYROTRO.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace CYROTRO.Tables.GUI
{
    /// <summary>
    /// Interaction logic for SelectedDevicesTable.xaml
    /// </summary>
    public partial class SelectedDevicesTable : Window
    {
        private Microsoft.Office.Interop.Visio.Application _app;
        /// <summary>
        /// Rebuilt from scratch on each export or drag, then sorted by HeaderPosition so the export
        /// follows the grid's visual column order.
        /// </summary>
        List<GalririoItemHeader> _headers = new List<GalririoItemHeader>();
        /// <summary>
        /// ProgID used by m_getVisio to look up a Visio instance that is already running.
        /// </summary>
        private const string VisioAppID = "visio.application";
        /// <summary>
        /// Window-relative point of the last left-button press, compared against later mouse moves
        /// to tell a drag from a click.
        /// </summary>
        private Point _startPoint;
        public SelectedDevicesTable(List<Additional.GalririoItem> galririoItems, Microsoft.Office.Interop.Visio.Application app)
        {
            // Columns only exist after InitializeComponent, so restoring their order has to come
            // after it. ItemsSource is assigned as a List, which the export code casts back to
            // List<GalririoItem>.
            InitializeComponent();
            _app = app;
            LoadColumnOrder();
            LoadExportCheckboxes();
            ExportColumnNamesCheckBox.IsChecked = Settings.Default._exportColumnHeaders;
            SelectedItemsDataGrid.ItemsSource = galririoItems;
        }

        private void LoadExportCheckboxes()
        {
            RacksShowCheckBoxes.IsChecked = Settings.Default._rackExport;
            DevicesShowCheckBoxes.IsChecked = Settings.Default._deviceExport;
            PatchPanelsShowCheckBoxes.IsChecked = Settings.Default._patchExport;
            TerminationPanelsShowCheckBoxes.IsChecked = Settings.Default._termExport;
            HardOptionsShowCheckBoxes.IsChecked = Settings.Default._hardExport;
            SoftOptionsShowCheckBoxes.IsChecked = Settings.Default._softExport;
        }
        /// <summary>
        /// Columns are matched by exact header text; any other header keeps its XAML position. Each
        /// stored position must lie between 0 and Count-1, or setting DisplayIndex throws. Setting
        /// one DisplayIndex shifts the others, so positions saved from one consistent layout
        /// restore that layout.
        /// </summary>
        private void LoadColumnOrder()
        {
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                // Header is assumed to be non-null; a null header throws on ToString.
                string columnHeaderName = SelectedItemsDataGrid.Columns[i].Header.ToString();
                if (columnHeaderName == "Type") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._typePosition; } 
                else if (columnHeaderName == "Sysname") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._sysnamePosition; }
                else if (columnHeaderName == "Model") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._modelPosition; }
                else if (columnHeaderName == "Location") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._locationPosition; }
                else if (columnHeaderName == "IP") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._ipPosition; }
                else if (columnHeaderName == "Power") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._powerPosition; }
                else if (columnHeaderName == "Description") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._descriptionPosition; }
                else if (columnHeaderName == "Quantity") { SelectedItemsDataGrid.Columns[i].DisplayIndex = Settings.Default._quantityPosition; }
            }
        }

        /// <summary>
        /// The casts from bool? throw InvalidOperationException if a checkbox is in the
        /// indeterminate state.
        /// </summary>
        private void SaveExportCheckboxes() {
            Settings.Default._rackExport = (bool)RacksShowCheckBoxes.IsChecked;
            Settings.Default._deviceExport = (bool)DevicesShowCheckBoxes.IsChecked;
            Settings.Default._patchExport = (bool)PatchPanelsShowCheckBoxes.IsChecked;
            Settings.Default._termExport = (bool)TerminationPanelsShowCheckBoxes.IsChecked;
            Settings.Default._hardExport = (bool)HardOptionsShowCheckBoxes.IsChecked;
            Settings.Default._softExport = (bool)SoftOptionsShowCheckBoxes.IsChecked;
            Settings.Default.Save();
        }
        /// <summary>
        /// Walks the columns in their definition order but stores each column's DisplayIndex, which
        /// is its on-screen position after the user has dragged headers around.
        /// </summary>
        private void SaveColumnOrder()
        {
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                string columnHeaderName = SelectedItemsDataGrid.Columns[i].Header.ToString();
                if (columnHeaderName == "Type") { Settings.Default._typePosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Sysname") { Settings.Default._sysnamePosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Model") { Settings.Default._modelPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Location") { Settings.Default._locationPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "IP") { Settings.Default._ipPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Power") { Settings.Default._powerPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Description") { Settings.Default._descriptionPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
                else if (columnHeaderName == "Quantity") { Settings.Default._quantityPosition = SelectedItemsDataGrid.Columns[i].DisplayIndex; }
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// Builds the type names in a fixed order, whatever order the boxes were checked in.
        /// Returns an empty list when none is checked.
        /// </summary>
        private List<string> GetWhatToExport()
        {
            List<string> ExportTypes = new List<string>();
            if (RacksShowCheckBoxes.IsChecked == true) ExportTypes.Add("Rack");
            if (DevicesShowCheckBoxes.IsChecked == true) ExportTypes.Add("Device");
            if (TerminationPanelsShowCheckBoxes.IsChecked == true) ExportTypes.Add("Termination Panel");
            if (HardOptionsShowCheckBoxes.IsChecked == true) ExportTypes.Add("Hard Option");
            if (SoftOptionsShowCheckBoxes.IsChecked == true) ExportTypes.Add("Soft Option");
            return ExportTypes;
        }

        private void TableBTN_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before any export work and closed once DrawTable returns.
            Hide();
            SaveColumnOrder();
            SaveExportCheckboxes();
            // Stored separately from the other checkbox settings and saved again so the header-row
            // choice persists.
            Settings.Default._exportColumnHeaders = (bool)ExportColumnNamesCheckBox.IsChecked;
            Settings.Default.Save();
            // Clearing keeps headers from a previous run from being added twice.
            _headers.Clear();
            for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
            {
                int columnHeaderDisplay = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                string columnHeaderName = SelectedItemsDataGrid.Columns[i].Header.ToString();
                // Each header combines the column's display index, its header text and the
                // Settings flag kept up to date by the header checkbox handlers further down.
                if (columnHeaderName == "Type") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._type));
                else if (columnHeaderName == "Sysname") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._sysname));
                else if (columnHeaderName == "Model") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._model));
                else if (columnHeaderName == "Location") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._location));
                else if (columnHeaderName == "IP") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._ip));
                else if (columnHeaderName == "Power") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._power));
                else if (columnHeaderName == "Description") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._description));
                else if (columnHeaderName == "Quantity") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._quantity));
            }
            // Example: if the user dragged Model to the front, Model has DisplayIndex 0 and Type
            // has 1, so the sorted list starts Model, Type.
            _headers = _headers.OrderBy(x => x.HeaderPosition).ToList();
            DrawTable();
            Close();
        }
        private void DrawTable()
        {
            // Only headers whose HeaderUsage is true are kept, still in display order.
            List<GalririoItemHeader> headersToExport = _headers.Where(x => x.HeaderUsage).ToList();
            List<Additional.GalririoItem> itemsToExport = (List<Additional.GalririoItem>)SelectedItemsDataGrid.ItemsSource;
            bool exportHeaders = (bool)ExportColumnNamesCheckBox.IsChecked;
            List<Additional.GalririoItem> newList = new List<Additional.GalririoItem>();
            // With the sum box unchecked, the grid's own list is used as-is, with no copy made.
            if (SumCheckBox.IsChecked == false) newList = itemsToExport;
            else
            {
                // Same grouping as in the drag handler: one row per Model, with quantities, and
                // power for devices, added up across the group.
                List<Additional.GalririoItem> newGalririoItems = itemsToExport.GroupBy(x => x.Model).Select(cl => new Additional.GalririoItem
                {
                    Type = cl.First().Type,
                    Sysname = "",
                    IP = "",
                    Power = cl.First().Type == "Device" ? cl.Sum(c => Convert.ToDouble(c.Power.Split(' ')[0], CultureInfo.InvariantCulture)).ToString() + " W" : "",
                    Location = "",
                    Model = cl.First().Model,
                    Quantity = cl.Sum(c => Convert.ToInt32(c.Quantity)).ToString(),
                    Description = cl.First().Description
                }).OrderBy(x => string.IsNullOrEmpty(x.Model)).ToList();
                newList = new List<Additional.GalririoItem>(newGalririoItems);
            }
        }

        #region update save data to w/e

        /// <summary>
        /// Each header checkbox writes its flag and saves at once, so the choice persists even if
        /// nothing is exported. The flag is read when the header list is built.
        /// </summary>
        private void TypeHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._type = true;
            else Settings.Default._type = false;
            Settings.Default.Save();
        }
        private void SysnameHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._sysname = true;
            else Settings.Default._sysname = false;
            Settings.Default.Save();
        }
        private void ModelHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._model = true;
            else Settings.Default._model = false;
            Settings.Default.Save();
        }
        private void LocationHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._location = true;
            else Settings.Default._location = false;
            Settings.Default.Save();
        }
        private void IPHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._ip = true;
            else Settings.Default._ip = false;
            Settings.Default.Save();
        }
        private void PowerHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._power = true;
            else Settings.Default._power = false;
            Settings.Default.Save();
        }
        private void DescriptionHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._description = true;
            else Settings.Default._description = false;
            Settings.Default.Save();
        }
        private void QuantityHeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox a = (CheckBox)sender;
            if (a.IsChecked == true) Settings.Default._quantity = true;
            else Settings.Default._quantity = false;
            Settings.Default.Save();
        }

        #endregion
        /// <summary>
        /// Finds Visio through the running-object table using the ProgID, not through the instance
        /// handed to the constructor. It throws a COMException when no Visio instance is running.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            object _visioApp = Marshal.GetActiveObject(VisioAppID);
            Microsoft.Office.Interop.Visio.Application _visio = (Microsoft.Office.Interop.Visio.Application)_visioApp;

            return _visio;
        }

        private void DragMeSelectedDevices_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // GetPosition(null) measures relative to the window, the same frame that the move
            // handler uses.
            _startPoint = e.GetPosition(null);
        }

        private void DragMeSelectedDevices_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A drag starts only when the left button is held and the pointer has moved past the
            // system drag threshold on either axis, so plain clicks on the grid do nothing.
            Vector diff = _startPoint - e.GetPosition(null);
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                Microsoft.Office.Interop.Visio.Application visio = m_getVisio();
                Microsoft.Office.Interop.Visio.Document vDoc = visio.ActiveDocument;
                // The stencil is opened read-only and docked on every drag, and its Rectangle
                // master becomes the drag payload that Visio accepts as a drop.
                Microsoft.Office.Interop.Visio.Document stencil = visio.Documents.OpenEx("BASIC_M.VSS", (short)(Microsoft.Office.Interop.Visio.VisOpenSaveArgs.visOpenRO | Microsoft.Office.Interop.Visio.VisOpenSaveArgs.visOpenDocked));
                Microsoft.Office.Interop.Visio.Master master = stencil.Masters["Rectangle"];
                DataObject dragData = new DataObject(master);
                // DoDragDrop blocks until the drop finishes. If it was cancelled or refused, the
                // handler returns before saving settings or drawing anything.
                if (DragDrop.DoDragDrop(SelectedItemsDataGrid, dragData, DragDropEffects.Copy) == DragDropEffects.None) return;
                // From here on the steps mirror the export button, but the window stays open
                // afterwards.
                SaveColumnOrder();
                SaveExportCheckboxes();
                Settings.Default._exportColumnHeaders = (bool)ExportColumnNamesCheckBox.IsChecked;
                Settings.Default.Save();
                _headers.Clear();
                for (int i = 0; i < SelectedItemsDataGrid.Columns.Count; i++)
                {
                    int columnHeaderDisplay = SelectedItemsDataGrid.Columns[i].DisplayIndex;
                    string columnHeaderName = SelectedItemsDataGrid.Columns[i].Header.ToString();
                    if (columnHeaderName == "Type") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._type));
                    else if (columnHeaderName == "Sysname") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._sysname));
                    else if (columnHeaderName == "Model") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._model));
                    else if (columnHeaderName == "Location") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._location));
                    else if (columnHeaderName == "IP") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._ip));
                    else if (columnHeaderName == "Power") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._power));
                    else if (columnHeaderName == "Description") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._description));
                    else if (columnHeaderName == "Quantity") _headers.Add(new GalririoItemHeader(columnHeaderDisplay, columnHeaderName, Settings.Default._quantity));
                }
                // Sorting by display position makes the drawn table follow the on-screen column
                // order.
                _headers = _headers.OrderBy(x => x.HeaderPosition).ToList();
                List<GalririoItemHeader> headersToExport = _headers.Where(x => x.HeaderUsage).ToList();
                // This cast depends on the constructor having set ItemsSource to a List of
                // GalririoItem.
                List<Additional.GalririoItem> itemsToExport = (List<Additional.GalririoItem>)SelectedItemsDataGrid.ItemsSource;
                // The bool? cast throws if the checkbox is in the indeterminate state.
                bool exportHeaders = (bool)ExportColumnNamesCheckBox.IsChecked;
                List<Additional.GalririoItem> newList = new List<Additional.GalririoItem>();
                if (SumCheckBox.IsChecked == false) newList = itemsToExport;
                else
                {
                    // Example: two rows with model "X", Type "Device", Power "100 W" and "50.5 W",
                    // and Quantity "1" and "2" become one row with Quantity "3" and Power 150.5
                    // followed by " W", formatted in the current culture. Power is read from the
                    // text before the first space with invariant culture, so a non-numeric value
                    // throws FormatException and a null one throws. When the group's first row is
                    // not a Device, Power is left empty. Sysname, IP and Location are blanked
                    // because they differ within a group.
                    List<Additional.GalririoItem> newGalririoItems = itemsToExport.GroupBy(x => x.Model).Select(cl => new Additional.GalririoItem
                    {
                        Type = cl.First().Type,
                        Sysname = "",
                        IP = "",
                        Power = cl.First().Type == "Device" ? cl.Sum(c => Convert.ToDouble(c.Power.Split(' ')[0], CultureInfo.InvariantCulture)).ToString() + " W" : "",
                        Location = "",
                        Model = cl.First().Model,
                        Quantity = cl.Sum(c => Convert.ToInt32(c.Quantity)).ToString(),
                        Description = cl.First().Description
                    }).OrderBy(x => string.IsNullOrEmpty(x.Model)).ToList();
                    newList = new List<Additional.GalririoItem>(newGalririoItems);
                }
                // The table is drawn through the Visio instance found by m_getVisio, after the
                // drop has completed.
                Table.DrawTable(headersToExport, exportHeaders, newList, visio);
            }
        }
    }
}
