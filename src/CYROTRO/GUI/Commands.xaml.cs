/*
 * A toolbar window whose buttons each build one command against the running Visio instance. Every
 * handler goes through Run, so any exception becomes a message box and the window stays open. Such
 * exceptions include a missing Visio instance, an empty selection or a text box that is not a
 * number. Commands on existing devices read the Visio selection. SelectedShapes gives the raw
 * shapes, SelectedItems keeps those GetFrameInfo recognises, and LibraryDevice rebuilds a group's
 * library record with its hard-option connectors. Drawing commands take their inputs from this
 * window's text boxes and combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using CYROTRO.Additional;
using CYROTRO.Attributes.GUI;
using CYROTRO.Attributes.Static;
using CYROTRO.Drawing;
using CYROTRO.SQLite;
using CYROTRO.Tables.GUI;
using Microsoft.Office.Interop.Visio;
using static CYROTRO.Additional.AvicadItemsViewModel;
using Application = Microsoft.Office.Interop.Visio.Application;
using Window = System.Windows.Window;

namespace CYROTRO.GUI
{
    /// <summary>
    /// One button per window or drawing command; each creates the command's class on the drawing
    /// open in Visio. Drawing commands replace the shape selected in Visio, as a dropped
    /// placeholder is replaced; the others read the selected device groups.
    /// </summary>
    public partial class Commands : Window
    {
        private const string VisioAppID = "visio.application";

        public Commands()
        {
            InitializeComponent();
        }

        private Application m_getVisio()
        {
            return (Application)Marshal.GetActiveObject(VisioAppID);
        }

        /// <summary>
        /// Runs a command and shows why it failed, for example when Visio is not running or
        /// nothing is selected.
        /// </summary>
        private void Run(Action command)
        {
            try
            {
                // Exceptions from the command, including those thrown by the constructors it
                // calls, are caught here and shown.
                command();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Information");
            }
        }

        private List<Shape> SelectedShapes()
        {
            // The list keeps the Selection's enumeration order; DeviceInRack_Click reads its [0]
            // and [1].
            return m_getVisio().ActiveWindow.Selection.Cast<Shape>().ToList();
        }

        private List<GalririoItem> SelectedItems()
        {
            // Shapes that GetFrameInfo maps to null are dropped. When nothing is left, the First()
            // calls in callers throw, and Run reports it.
            return SelectedShapes().Select(GalririoItemsMethods.GetFrameInfo).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The library device of a device group, its sysname kept and the connectors of the hard
        /// options stored in its Data2 added.
        /// </summary>
        private static Device LibraryDevice(Shape group)
        {
            GalririoItem item = GalririoItemsMethods.GetDeviceInfo(group);
            // The library record is found by the group's manufacturer and model, then given the
            // drawing's sysname.
            Device dv = SQLiteMethods.GetDeviceInfo(item.Manufacturer, "Full_Table", item.Manufacturer, item.Model);
            dv.Sysname = item.Sysname;
            List<string> names = HardOptions(group);
            // Only library options whose OptName is among the group's hard options are merged.
            foreach (var option in SQLiteMethods.GetHardOptions(item.Manufacturer, item.Model).Where(x => names.Contains(x.OptName)))
            {
                if (option.INs != "No")
                {
                    // "No" marks an empty list; otherwise entries are joined with a backslash. For
                    // example, INs "A" plus option "B" gives "A\B", and "No" plus "B" gives "B".
                    if (dv.INs != "No") dv.INs += @"\" + option.INs; else dv.INs = option.INs;
                }
                if (option.OUTs != "No")
                {
                    if (dv.OUTs != "No") dv.OUTs += @"\" + option.OUTs; else dv.OUTs = option.OUTs;
                }
            }
            return dv;
        }

        private static List<string> HardOptions(Shape group)
        {
            // A null list becomes an empty one, so callers can pass it on without checks.
            return VisioOptionClass.GetHardOptionsData(group, "").Value ?? new List<string>();
        }

        private static List<string> SoftOptions(Shape group)
        {
            return VisioOptionClass.GetSoftOptionsData(group, "").Value ?? new List<string>();
        }

        /// <summary>
        /// The entries of a connector list, each ending with its "\".
        /// </summary>
        private static List<string> Tokens(string connectors)
        {
            // Each connector is rebuilt as Layer:Quantity_ConnectorInfo(Description\. For example,
            // layer 1, quantity 2, info HDMI and description In give 1:2_HDMI(In\.
            return BlockCalculations.GetConnectors(connectors, new List<string>())
                .Select(c => c.Layer + ":" + c.Quantity + "_" + c.ConnectorInfo + "(" + c.Description + @"\").ToList();
        }

        private static string Chosen(ComboBox comboBox)
        {
            // With nothing selected the cast yields null, and reading Content throws a
            // NullReferenceException, which Run reports.
            return ((ComboBoxItem)comboBox.SelectedItem).Content.ToString();
        }

        private Device TypedLibraryDevice()
        {
            // The typed manufacturer and model select the library record; a record that is not
            // found surfaces as an exception through Run.
            return SQLiteMethods.GetDeviceInfo(ManufacturerTextBox.Text, "Full_Table", ManufacturerTextBox.Text, ModelTextBox.Text);
        }

        private void SchemesManager_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new SchemesManager().Show());
        }

        private void Kits_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new Kits().Show());
        }

        private void FillFrame_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new FF().Show());
        }

        private void ChassisTable_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new DrawTableChassis().Show());
        }

        private void Masks_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new MasksForm().Show());
        }

        private void Align_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new SelectConnectorsAlign().Show());
        }

        private void CompareExcel_Click(object sender, RoutedEventArgs e)
        {
            // The file dialog runs outside Run; only opening the comparison window is guarded.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "Excel file (*.xlsx)|*.xlsx" };
            if (openFileDialog.ShowDialog() == true)
            {
                Run(() => new Excel.ExcelItemsWindow(openFileDialog.FileName).Show());
            }
        }

        private void Markers_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new SelectConnectorsFA(PrefixTextBox.Text, NumberTextBox.Text, SuffixTextBox.Text, Chosen(MarkerComboBox)).Show());
        }

        private void ChangeFilters_Click(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                // Only the first selected shape is used, and an empty selection throws in First().
                Shape group = SelectedShapes().First();
                new ChangeFilters(LibraryDevice(group), HardOptions(group), SoftOptions(group), group.Data2).Show();
            });
        }

        private void AddSpace_Click(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                Shape group = SelectedShapes().First();
                Device dv = LibraryDevice(group);
                // The IN and OUT lists, with hard-option connectors already merged, are split into
                // tokens for the space editor.
                new AddSpace.AddSpaceWpf(dv, Tokens(dv.INs), Tokens(dv.OUTs), HardOptions(group), SoftOptions(group), group.Data2, group).Show();
            });
        }

        private void DevicesTable_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new SelectedDevicesTable(SelectedItems(), m_getVisio()).Show());
        }

        private void ParameterValues_Click(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                // The first recognised selected item supplies the sysname, manufacturer and model
                // shown in the values window.
                GalririoItem item = SelectedItems().First();
                string folder = ProjectAttributesMethods.GetActiveFilePath();
                // An unsaved drawing has no folder for the parameter file, so the user is told to
                // save it first.
                if (folder == "")
                {
                    MessageBox.Show(this, "Save the drawing first", "Information");
                    return;
                }
                // Creates the file and tables before the window opens, so the window always finds
                // them.
                ProjectAttributesMethods.CreateProjectAttributesDataBase(folder);
                new ParameterValues(folder, item.Sysname, item.Manufacturer, item.Model).Show();
            });
        }

        private void ReplaceDevices_Click(object sender, RoutedEventArgs e)
        {
            // Only items of type "Device" are passed on. ShowDialog keeps this window waiting
            // until the replace window closes.
            Run(() => new AadbReplaceDevices(SelectedItems().Where(x => x.Type == "Device").ToList()).ShowDialog());
        }

        /// <summary>
        /// Select the device first, then the rack group.
        /// </summary>
        private void DeviceInRack_Click(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                var app = m_getVisio();
                List<Shape> shapes = SelectedShapes();
                // shapes[1] is the rack group; with fewer than two selected shapes the index
                // throws and Run reports it.
                GalririoItem rack = GalririoItemsMethods.GetDeviceInfo(shapes[1]);
                // The view choice overwrites the rack item's Model before it is passed on, and
                // "Side" selects the side view.
                rack.Model = Chosen(ViewComboBox);
                new DrawDeviceInRack(GalririoItemsMethods.GetDeviceInfo(shapes[0]), app.ActivePage, Convert.ToDouble(HeightTextBox.Text),
                    Convert.ToDouble(WidthTextBox.Text), shapes[1], Convert.ToDouble(QuantityTextBox.Text), rack.Model == "Side",
                    FrontCheckBox.IsChecked == true, rack);
            });
        }

        private void DrawDevice_Click(object sender, RoutedEventArgs e)
        {
            // Draws from the typed manufacturer and model, with no options and an empty Data2.
            Run(() => new DrawDevice(TypedLibraryDevice(), new List<string>(), false, new List<string>(), new List<string>(), ""));
        }

        private void DrawChassis_Click(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                Device dv = TypedLibraryDevice();
                // The chassis gets the typed name as its sysname.
                dv.Sysname = NameTextBox.Text;
                new GALRIRIO_Revit.DrawChassis(dv, Chosen(LayoutComboBox), Convert.ToInt32(RowsTextBox.Text), Convert.ToInt32(SlotsTextBox.Text));
            });
        }

        private void DrawRack_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new DrawRack(new Rack { Rackname = NameTextBox.Text, Height = HeightTextBox.Text, Width = WidthTextBox.Text, Depth = DepthTextBox.Text },
                Chosen(ViewComboBox)));
        }

        private void DrawPatchPanel_Click(object sender, RoutedEventArgs e)
        {
            Run(() => new DrawPatchPanel(new PatchPanel
            {
                Sysname = NameTextBox.Text, Quantity = QuantityTextBox.Text, Connector = ConnectorsTextBox.Text,
                Width = WidthTextBox.Text, Depth = DepthTextBox.Text, Height = HeightTextBox.Text
            }, m_getVisio(), new List<string>(), true));
        }

        private void DrawTerminationPanel_Click(object sender, RoutedEventArgs e)
        {
            // The connector text is split on commas and trimmed; for example, "A, B" gives A and
            // B.
            Run(() => new DrawTerminationPanel(new TerminationPanel
            {
                Sysname = NameTextBox.Text, Connectors = ConnectorsTextBox.Text.Split(',').Select(x => x.Trim()).ToList(),
                Width = WidthTextBox.Text, Depth = DepthTextBox.Text, Height = HeightTextBox.Text
            }, m_getVisio()));
        }
    }
}
