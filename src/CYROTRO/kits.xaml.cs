/*
 * Lets a user pick a kit stored in a local SQLite file, list its devices in a grid, and drag each
 * device into the running Visio instance, while counting how many times each row has been placed.
 * The constructor creates the kit tables when they are absent, fills the kit combo box and loads
 * custom layer names from a text file. Choosing a kit reloads the device rows and flags those with
 * no match in Full_Table; such rows are painted red and cannot be dragged. A drag that ends in a
 * drop runs DrawDevice with the checked signal types, and a success bumps the row's count in
 * devices. The row is then recolored by comparing that count with the kit's quantity.
 */
using CYROTRO.Drawing;
using CYROTRO.SQLite;
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = Microsoft.Office.Interop.Visio.Application;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;
using Colors = System.Windows.Media.Colors;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Data.SQLite;
using System.IO;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using CYROTRO.Additional;
using System.Windows.Media;

namespace CYROTRO
{
    /// <summary>
    /// Interaction logic for kits.xaml
    /// </summary>
    public partial class Kits : Window
    {
        private const string directory = @"C:\Users\Public\SharedLibrary";
        /// <summary>
        /// Parameters.sqlite3 under the shared folder holds both the kit tables created below and
        /// the Full_Table that devices are checked against.
        /// </summary>
        private const string m_ConnectionString = @"Data Source=" + directory + @"\Parameters.sqlite3";
        /// <summary>
        /// Maps a grid row index to how many times that row's device was drawn successfully. It is
        /// keyed by position, not by device ID, so it is cleared whenever a different kit is
        /// chosen.
        /// </summary>
        private Dictionary<int, int> devices;
        /// <summary>
        /// Mouse position recorded on left-button press, relative to the window because GetPosition
        /// gets null; MouseMove measures drag distance from it.
        /// </summary>
        private Point _startPoint;

        /// <summary>
        /// Layers.txt holds one custom layer name per line, read by the constructor.
        /// </summary>
        static public string _layersPath = $@"{directory}\Settings\Layers.txt";
        static public string _layersFolderPath = $@"{directory}\Settings\";

        public Kits()
        {
            InitializeComponent();
            devices = new Dictionary<int, int>();
            // Creating the three tables up front lets the SELECTs in GetKits and
            // KitsComboBox_SelectionChanged run on a fresh database file. Every column except id
            // is text, so quantities and kit IDs come back as strings.
            SQLiteMethods.RunQuery(m_ConnectionString, "CREATE TABLE IF NOT EXISTS Kits ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_title VARCHAR(250), kit_version VARCHAR(250))");
            SQLiteMethods.RunQuery(m_ConnectionString, "CREATE TABLE IF NOT EXISTS KitsDevices ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250))");
            SQLiteMethods.RunQuery(m_ConnectionString, "CREATE TABLE IF NOT EXISTS KitsAdditional ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), description VARCHAR(250), quantity VARCHAR(250))");

            KitsComboBox.ItemsSource = GetKits();

            customLayers = new List<CustomLayer>();
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);
            if (!File.Exists(_layersPath))
            {
                // File.Create returns an open FileStream, so Close releases the handle before
                // ReadAllLines opens the same file.
                File.Create(_layersPath).Close();
            }
            string[] lines = File.ReadAllLines(_layersPath);
            foreach (string line in lines)
            {
                try
                {
                    // Only empty lines and lines of exactly one space are skipped. A line of two
                    // spaces or a tab still becomes a layer.
                    if (line == "" || line == " ")
                        continue;

                    customLayers.Add(new CustomLayer() { IsSelected = false, Layer = line });
                }
                catch
                {

                }
            }

            // Each CustomLayer starts unselected; GetSelectedTypes later reads IsSelected from
            // these same objects through the combo box items.
            CustomLayerComboBox.ItemsSource = customLayers;
        }

        /// <summary>
        /// Builds the combo box source by copying each row from ReturnKits into a new Kit inside an
        /// ObservableCollection. On a query error it gets the partial or empty list ReturnKits
        /// returns.
        /// </summary>
        public static ObservableCollection<Kit> GetKits()
        {
            ObservableCollection<Kit> kits = new ObservableCollection<Kit>();
            List<Kit> storedKits = ReturnKits(m_ConnectionString, "SELECT * FROM Kits");
            foreach (Kit stored in storedKits)
            {
                Kit kit = new Kit();
                kit.ID = stored.ID;
                kit.KitTitle = stored.KitTitle;
                kit.KitVersion = stored.KitVersion;
                kits.Add(kit);
            }
            return kits;
        }

        /// <summary>
        /// Runs the given SQL and maps the id, kit_title and kit_version columns of each row to a
        /// Kit, reading every value as a string. If anything throws, the message is shown and the
        /// rows read so far are returned, so callers get an empty or partial list rather than an
        /// exception.
        /// </summary>
        public static List<Kit> ReturnKits(string connection, string command)
        {
            List<Kit> kits = new List<Kit>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                Kit kit = new Kit();
                                kit.ID = r["id"].ToString();
                                kit.KitTitle = r["kit_title"].ToString();
                                kit.KitVersion = r["kit_version"].ToString();
                                kits.Add(kit);
                            }
                        }
                        conn.Close();
                    }
                }
                return kits;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return kits;
            }
        }

        /// <summary>
        /// Same pattern as ReturnKits, but it maps the KitsDevices columns. State is not a column,
        /// so it stays null here and is set only by the caller.
        /// </summary>
        public static List<KitDevice> ReturnKitsDevices(string connection, string command)
        {
            List<KitDevice> kitDevices = new List<KitDevice>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.CommandType = System.Data.CommandType.Text;
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                KitDevice device = new KitDevice();
                                device.ID = r["id"].ToString();
                                device.KitID = r["kit_id"].ToString();
                                device.Manufacturer = r["manufacturer"].ToString();
                                device.Model = r["model"].ToString();
                                device.Quantity = r["quantity"].ToString();
                                kitDevices.Add(device);
                            }
                        }
                        conn.Close();
                    }
                }
                return kitDevices;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return kitDevices;
            }
        }

        private void KitsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Counts belong to the previous kit's row positions, so they are dropped before the
            // new rows are loaded.
            devices.Clear();
            Kit kit = (Kit)KitsComboBox.SelectedItem;
            string id = kit.ID;
            // The kit ID is compared as quoted text because kit_id is a VARCHAR column.
            List<KitDevice> kitDevices = ReturnKitsDevices(m_ConnectionString, $"SELECT * FROM KitsDevices WHERE kit_id='{EscapeSql(id)}'");
            foreach(KitDevice kitDevice in kitDevices)
            {
                string sqlCommand = $"SELECT COUNT(1) FROM Full_Table WHERE Manufacturer = '{EscapeSql(kitDevice.Manufacturer)}' AND Model='{EscapeSql(kitDevice.Model)}'";
                string queryResponse = SQLiteMethods.GetInfoSQLite(kitDevice.Manufacturer, sqlCommand);
                // A count of "0" and an empty response are both treated as absent. The "Not In
                // Database" marker then drives both the red row color and the drag refusal in
                // MouseMove.
                if (queryResponse == "0" || queryResponse == "")
                {
                    kitDevice.State = "Not In Database";
                }
            }
            KitDevicesDataGrid.ItemsSource = kitDevices;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each quote, e.g. A'B
        /// becomes A''B. A null value becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Attaches to an already running Visio through its ProgID and does not start one.
        /// Marshal.GetActiveObject throws when no instance is registered.
        /// </summary>
        private Application m_getVisio()
        {
            Application vsoInstance;
            object vsoInstanceObject = Marshal.GetActiveObject(VisioAppID);
            vsoInstance = (Application)vsoInstanceObject;
            return vsoInstance;
        }

        const string VisioAppID = "visio.application";

        private void KitDevicesDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void KitDevicesDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            KitDevice selectedDevice = KitDevicesDataGrid.SelectedItem as KitDevice;
            // Rows flagged as missing from Full_Table cannot start a drag, because no device data
            // exists to draw them.
            if (selectedDevice == null || selectedDevice.State == "Not In Database")
            {
                return;
            }
            int selectedIndex = KitDevicesDataGrid.SelectedIndex;
            Vector diff = _startPoint - e.GetPosition(null);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag begins only after the pointer moves farther than the system threshold on
                // either axis. For example, moving 2 pixels when the threshold is 4 does nothing.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    Application app = m_getVisio();
                    Document doc = app.ActiveDocument;

                    // The two open flags are distinct bits, so adding them equals OR-ing them: the
                    // stencil opens docked and read-only.
                    Document stencil = app.Documents.OpenEx("BASIC_M.VSS", (short)VisOpenSaveArgs.visOpenDocked + (short)VisOpenSaveArgs.visOpenRO);

                    Master master = stencil.Masters["Rectangle"];


                    // The stencil's Rectangle master becomes the drag payload handed to whatever
                    // accepts the drop.
                    DataObject data = new DataObject(master);

                    // Inicializar e iniciar a operação de arrastar e soltar
                    Ellipse ellipse = new Ellipse();
                    // DoDragDrop blocks until the drop completes or is cancelled. A result of None
                    // means nothing accepted the drop, so no device is drawn or counted.
                    if (DragDrop.DoDragDrop(KitDevicesDataGrid, data, DragDropEffects.Copy) == DragDropEffects.None) return;

                    _dv = SQLiteMethods.GetDeviceInfo(selectedDevice.Manufacturer, "Full_Table", selectedDevice.Manufacturer, selectedDevice.Model);

                    // Rebuilds _typeOfSignal from the checkboxes at drop time, so DrawDevice gets
                    // the layers checked at that moment.
                    GetSelectedTypes();
                    DrawDevice drawDevice = new DrawDevice(_dv, _typeOfSignal, false, new List<string>(), new List<string>(), "");
                    // Only a successful draw counts toward the row. A first success stores 1, and
                    // later ones add 1.
                    if (drawDevice.GetResult())
                    {

                        if (devices.ContainsKey(selectedIndex))
                        {
                            devices[selectedIndex] = devices[selectedIndex] + 1;
                        }

                        else
                        {
                            devices[selectedIndex] = 1;
                        }
                    }
                    // WPF raises LoadingRow only when it builds row containers, so the handler is
                    // called by hand here to repaint the dragged row with its new count.
                    DataGridRow row = (DataGridRow)KitDevicesDataGrid.ItemContainerGenerator.ContainerFromIndex(selectedIndex);
                    DataGridRowEventArgs rowArgs = new DataGridRowEventArgs(row);
                    KitDevicesDataGrid_LoadingRow(KitDevicesDataGrid, rowArgs);
                }
            }
        }

        /// <summary>
        /// Rebuilds the shared _typeOfSignal list, with a fixed code for each checked signal
        /// checkbox in the order shown, then the name of every selected custom layer. A null
        /// IsChecked, the indeterminate state, counts as unchecked.
        /// </summary>
        private void GetSelectedTypes()
        {
            _typeOfSignal.Clear();
            if (VideoDigitalCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("VideoD");
            }
            if (AudioDigitalCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("AudioD");
            }
            if (VideoAnalogCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("VideoA");
            }
            if (AudioAnalogCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("AudioA");
            }
            if (NetworkCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("LAN");
            }
            if (ControlCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("CTRL");
            }
            if (SyncCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("Sync");
            }
            if (FibreCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("Fibre");
            }
            if (PowerSupplyCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("PWR");
            }
            if (DataCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("Data");
            }
            if (PoeCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("PoE");
            }
            if (RfCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("RF");
            }
            if (HybridCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("Hybrid");
            }
            if (IntercomCheckBox.IsChecked ?? false)
            {
                _typeOfSignal.Add("Intercom");
            }
            foreach(CustomLayer cl in CustomLayerComboBox.Items)
            {
                if(cl.IsSelected)
                {
                    _typeOfSignal.Add(cl.Layer);
                }
            }
        }

        /// <summary>
        /// Colors a row by comparing the kit quantity with the placed count: equal is light green,
        /// more placed than required is light yellow, fewer is white. For example, with quantity
        /// "3", 3 placements give green, 4 give yellow and 2 give white.
        /// </summary>
        private void KitDevicesDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            KitDevice kitDevice = e.Row.Item as KitDevice;
            int rowIndex = e.Row.GetIndex();
            if (kitDevice != null)
            {
                if (kitDevice.State == "Not In Database")
                {
                    e.Row.Background = new SolidColorBrush(Colors.Red);
                    return;
                }
                try
                {

                    // A row never placed has no key in devices, and a non-numeric quantity cannot
                    // be converted. Both throw and fall to the catch, which paints the row white.
                    if (Convert.ToInt32(kitDevice.Quantity) == devices[rowIndex])
                    {
                        e.Row.Background = new SolidColorBrush(Colors.LightGreen);
                    }
                    else if (Convert.ToInt32(kitDevice.Quantity) < devices[rowIndex])
                    {
                        e.Row.Background = new SolidColorBrush(Colors.LightYellow);
                    }
                    else
                    {
                        e.Row.Background = new SolidColorBrush(Colors.White);
                    }
                }
                catch
                {
                    e.Row.Background = new SolidColorBrush(Colors.White);
                }
            }
        }

        /// <summary>
        /// Holds the device data last fetched for a drop, and it is replaced on every successful
        /// drag.
        /// </summary>
        private Device _dv = new Device();
        private List<string> _typeOfSignal = new List<string>();
        /// <summary>
        /// Reassigned in the constructor with the entries read from Layers.txt.
        /// </summary>
        private List<CustomLayer> customLayers = new List<CustomLayer>();

        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
    /// <summary>
    /// One row of the Kits table, with every value held as text. ToString joins the title and
    /// version, so a kit titled Rack with version 2 reads "Rack - 2".
    /// </summary>
    public class Kit
    {
        public string ID { get; set; }
        public string KitTitle { get; set; }
        public string KitVersion { get; set; }

        public override string ToString()
        {
            return KitTitle + " - " + KitVersion;
        }
    }
    /// <summary>
    /// Three string properties pairing an ID with a kit name and a quantity.
    /// </summary>
    public class KitQuantity
    {
        public string ID { get; set; }
        public string Kit { get; set; }
        public string Quantity { get; set; }
    }

    /// <summary>
    /// One row of KitsDevices, plus State, which is not stored. State is set only to "Not In
    /// Database" by the selection handler and otherwise stays null.
    /// </summary>
    public class KitDevice
    {
        public string ID { get; set; }
        public string KitID { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Quantity { get; set; }
        public string State { get; set; }
    }
    /// <summary>
    /// Mirrors the columns of the KitsAdditional table created in the Kits constructor, with every
    /// value as a string.
    /// </summary>
    public class KitAdditional
    {
        public string ID { get; set; }
        public string KitID { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
    }
}
