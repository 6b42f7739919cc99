/*
 * Drives a window that reads device and cable shapes from the running Visio instance into grids
 * and writes user edits back to the drawing. The constructor captures the application and builds
 * four view models from its active page. Each handler then changes shapes and calls the matching
 * update method, so the grids re-read the page. A sysname change spreads from device shapes to
 * chassis cards, cable records, labels and the attribute database, and three handlers repeat that
 * sequence. Other handlers export lists or computed coordinates to spreadsheets, import attribute
 * values into SQLite and store export settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SpreadsheetLight;
using CYROTRO.Additional;
using CYROTRO.Excel;
using CYROTRO.Attributes.Classes;
using CYROTRO.Attributes.Static;
using CYROTRO.Attributes.VM;
using CYROTRO.Attributes.Excel;
using CYROTRO.Parameters.VM;
using System.Windows.Threading;
using CYROTRO.Attributes.GUI;
using CYROTRO.Geometry;
using static CYROTRO.Geometry.StaticGeometry;
using CYROTRO.SQLite;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace CYROTRO.GUI
{
    /// <summary>
    /// Interaction logic for SchemesManager.xaml
    /// </summary>
    public partial class SchemesManager : Window
    {
        #region Equipment
        /// <summary>
        /// Equipment view model bound to EquipmentDatagrid and built from the active page. Its
        /// GalririoItems list also seeds pavm and pvm. Every handler that changes device shapes calls
        /// AvicadItemsUpdate on it so the grid re-reads the page.
        /// </summary>
        AvicadItemsViewModel aivm;
        /// <summary>
        /// Sysname, IP and Location of the row being edited, captured in
        /// EquipmentDatagrid_BeginningEdit. CellEditEnding compares the typed text against them and
        /// finds drawing shapes by _oldSysname, so Location and IP edits depend on BeginningEdit
        /// having run for the same row.
        /// </summary>
        private string _oldSysname = "";
        private string _oldIP = "";
        private string _oldLocation = "";
        /// <summary>
        /// ProgID handed to Marshal.GetActiveObject in m_getVisio; it attaches to an instance that
        /// is already running and registered rather than starting one.
        /// </summary>
        private const string VisioAppID = "visio.application";
        /// <summary>
        /// Cable view model for CableListDatagrid; GalririoCablesUpdate re-reads it from the active
        /// page after cable deletions and sysname renames.
        /// </summary>
        GalririoCablesViewModel acvm;
        /// <summary>
        /// Visio application captured in the constructor. Handlers read ActivePage and
        /// ActiveDocument from it when they run. If the user switches pages in Visio, later edits
        /// act on the new page while the grids still show the page they last loaded.
        /// </summary>
        Microsoft.Office.Interop.Visio.Application _app;
        #endregion

        #region Equipment Lists
        /// <summary>
        /// Project attribute view model seeded from the equipment list; rename paths call
        /// ProjectAttributeVMUpdate on it after the attribute database has been renamed.
        /// </summary>
        ProjectAttributeVM pavm;
        /// <summary>
        /// Parameters view model seeded once from the equipment list in the constructor; no handler
        /// here refreshes it.
        /// </summary>
        ParametersVM pvm;
        #endregion

        /// <summary>
        /// Fallback and lower bound, in millimetres, for the patch and termination panel width
        /// settings: an unparsable or smaller entry is saved as 8.
        /// </summary>
        double defaultPanelValue = 8;

        /// <summary>
        /// Wires each grid to its own view model, all built from the Visio page that is active when
        /// the window opens, then loads saved export settings into the Settings tab. If no Visio
        /// instance is registered, GetActiveObject throws and the window is never constructed.
        /// </summary>
        public SchemesManager()
        {
            InitializeComponent();

            var app = m_getVisio();
            _app = app;

            // Each grid gets its own DataContext, so its ItemsSource binding resolves against that
            // view model rather than against the window.
            aivm = new AvicadItemsViewModel(app.ActivePage);
            EquipmentDatagrid.DataContext = aivm;

            acvm = new GalririoCablesViewModel(app.ActivePage);
            CableListDatagrid.DataContext = acvm;

            // pavm and pvm receive a copied list from ToList, so later changes to aivm.GalririoItems
            // reach them only through explicit update calls.
            pavm = new ProjectAttributeVM(aivm.GalririoItems.ToList());
            ProjectAttributesDataGrid.DataContext = pavm;

            pvm = new ParametersVM(aivm.GalririoItems.ToList());
            ParametersDataGrid.DataContext = pvm;

            #region Revit Export
            // Assigning Text raises each box's TextChanged handler, which parses, clamps and saves
            // the value back to settings. The checkboxes save on Click instead, so setting
            // IsChecked here writes nothing.
            BlockWidthTextBox.Text = Properties.Settings.Default.BlockWidth.ToString();
            SpaceHeightTextBox.Text = Properties.Settings.Default.SpaceHeight.ToString();
            AddFirstLastSpaceCheckBox.IsChecked = Properties.Settings.Default.AddFirstLastSpace;

            PatchPanelTextBox.Text = Properties.Settings.Default.PatchPanelWidth.ToString();
            TerminationPanelTextBox.Text = Properties.Settings.Default.TerminationPanelWidth.ToString();
            #endregion

            #region Multipage Project
            // DeleteCables and the rename paths read the stored setting, not this checkbox, when
            // they decide whether every page of the document is scanned.
            MultipageProjectCheckBox.IsChecked = Properties.Settings.Default.MultipageProject;
            #endregion
        }

        /// <summary>
        /// Returns the running Visio instance by casting the COM object registered under
        /// VisioAppID; called once in the constructor and again by the CAD/Revit export.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            Microsoft.Office.Interop.Visio.Application app;
            var instance = System.Runtime.InteropServices.Marshal.GetActiveObject(VisioAppID);
            app = (Microsoft.Office.Interop.Visio.Application)instance;
            return app;
        }

        /// <summary>
        /// Exports the rows currently held by aivm, which are the active page's items as last
        /// loaded; ExportAllPagesExcelEquipmentBTN_Click builds its list from every page instead.
        /// The header list is passed to the export helper alongside the items.
        /// </summary>
        private void ExportExcelEquipmentBTN_Click(object sender, RoutedEventArgs e)
        {
            var fieldNames = new List<string>();
            fieldNames.Add("Type");
            fieldNames.Add("Number");
            fieldNames.Add("Sysname");
            fieldNames.Add("Manufacturer");
            fieldNames.Add("Model");
            fieldNames.Add("Description");
            fieldNames.Add("Quantity");
            fieldNames.Add("Location");
            fieldNames.Add("Power");
            fieldNames.Add("IP");
            Excel.Excel.ExportEquipmentSpreadSheet(aivm.GalririoItems.ToList(), fieldNames, "Equipment List");
        }

        /// <summary>
        /// Edits one device through the properties dialog and pushes the result into the drawing.
        /// Matching device shapes get the new info, labels equal to the old sysname are relabelled,
        /// cards in chassis and chassis are renamed, and cable records, marks and label records on
        /// the active page are rewritten. The attribute database rows are then
        /// renamed and all three affected views refreshed. Nothing is written unless the dialog
        /// returns true.
        /// </summary>
        private void ChangeDeviceProperties_Click(object sender, RoutedEventArgs e)
        {
            GalririoItem avi = (GalririoItem)EquipmentDatagrid.SelectedItem;
            var avip = new GalririoItemProperties(avi);
            avip.ShowDialog();
            if (avip.DialogResult == true)
            {
                GalririoItem item = avip.GetGalririoItem();
                // The dialog's type is discarded in favour of the original, which keeps the
                // SetDeviceInfo versus SetDeviceInfoPanel choice below tied to the shape's actual
                // kind.
                item.Type = avi.Type;
                // The duplicate check runs only when the sysname changed; otherwise the item would
                // collide with itself. Both sides are upper-cased, so renaming DSP1 to dsp2 is
                // refused when DSP2 already exists on the active page.
                if (avi.Sysname != item.Sysname)
                {
                    var galririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(_app.ActivePage);
                    var sysnameList = galririoItems.Select(x => x.Sysname.ToUpper()).ToList();
                    if (sysnameList.Contains(item.Sysname.ToUpper()))
                    {
                        MessageBox.Show(this, "This sysname already exists", "Information");
                        return;
                    }
                }
                var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
                foreach (var device in devices)
                {
                    // Shapes whose device info cannot be read or written are skipped silently, so
                    // the update can be partial.
                    try
                    {
                        var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                        // Shapes are matched on their stored sysname, which is still the old one
                        // held in avi.Sysname, so every shape belonging to the device is updated,
                        // not just one.
                        if (tempAvi.Sysname == avi.Sysname)
                        {
                            // Type Device uses SetDeviceInfo; every other type goes through
                            // SetDeviceInfoPanel. tempAvi.Rack is passed so the rack stored on the
                            // shape is kept rather than whatever the dialog returned.
                            if (item.Type == "Device")
                            {
                                AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, item, item.Type, tempAvi.Rack);
                            }
                            if (item.Type != "Device")
                            {
                                AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, item, item.Type, tempAvi.Rack);
                            }
                            // Child labels are replaced only when their whole text equals the old
                            // sysname; a label such as 'CAM1 rear' is left as it is.
                            foreach (Microsoft.Office.Interop.Visio.Shape inner in device.Shapes)
                            {
                                if (inner.Text == avi.Sysname)
                                {
                                    inner.Text = item.Sysname;
                                }
                            }
                        }
                        // Checked for every device shape, matched or not, because the top-level
                        // text can carry the sysname independently of the stored info.
                        if (device.Text == avi.Sysname)
                        {
                            device.Text = item.Sysname;
                        }
                    }
                    catch (Exception) { }
                }
                #region Update Cards In Chassis and Chassis Properties
                // Cards in chassis and chassis shapes are renamed across the application, as in
                // the other rename paths: the first child label equal to the old name and the
                // stored sysname.
                foreach (Microsoft.Office.Interop.Visio.Shape card in AvicadItemsViewModel.GalririoItemsMethods.GetCardsInChassis(_app).Concat(AvicadItemsViewModel.GalririoItemsMethods.GetChassis(_app)))
                {
                    GalririoItem avic = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(card);
                    if (avic.Sysname == avi.Sysname)
                    {
                        foreach (Microsoft.Office.Interop.Visio.Shape inner in card.Shapes)
                        {
                            if (inner.Text == avi.Sysname)
                            {
                                inner.Text = item.Sysname;
                                break;
                            }
                        }
                        avic.Sysname = item.Sysname;
                        AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(card, avic, avic.Type, avic.Rack);
                    }
                }
                #endregion

                // The equipment grid is reloaded as soon as device, card and chassis shapes are
                // done; cable records are handled next.
                aivm.AvicadItemsUpdate(_app.ActivePage);


                #region Update Cable Properties
                // This pass walks only the active page, even when MultipageProject is set, unlike
                // the grid and menu rename paths.
                foreach (Microsoft.Office.Interop.Visio.Shape shape in _app.ActivePage.Shapes)
                {
                    // Cable labels and Feather/Arrow/Hexagon/Rectangle marks: Data2 and Data3
                    // each hold one cable end as '|'-separated fields with the sysname first.
                    // When that first field equals the old name, String.Replace swaps it
                    // throughout the string: for a rename from CAM1 to CAM2, 'CAM1|...' becomes
                    // 'CAM2|...'.
                    if (shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" || shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle")
                    {
                        if (shape.Data2.Split('|').ElementAt(0) == avi.Sysname)
                        {
                            shape.Data2 = shape.Data2.Replace(avi.Sysname, item.Sysname);
                        }
                        if (shape.Data3.Split('|').ElementAt(0) == avi.Sysname)
                        {
                            shape.Data3 = shape.Data3.Replace(avi.Sysname, item.Sysname);
                        }
                    }
                    // Connector shapes carry the full cable record in Data1. The record is parsed,
                    // its end sysnames are swapped, and it is written back as thirteen '||'-joined
                    // fields in a fixed order. All three rename paths write this same order, so a
                    // change to it must be made in each. Connectors that fail to parse are
                    // skipped.
                    if (shape.NameU.Contains("Dynamic connector"))
                    {
                        try
                        {
                            GalririoCable tempAvc = new GalririoCable(shape);
                            if (tempAvc.SysnameIn == avi.Sysname)
                            {
                                tempAvc.SysnameIn = item.Sysname;
                            }
                            if (tempAvc.SysnameOut == avi.Sysname)
                            {
                                tempAvc.SysnameOut = item.Sysname;
                            }
                            shape.Data1 = tempAvc.CableNumber + "||" + tempAvc.SysnameOut + "||" + tempAvc.ConnectorOut + "||" + tempAvc.DescriptionOut + "||" + tempAvc.ModelOut +
                            "||" + tempAvc.LocationOut + "||" + tempAvc.SysnameIn + "||" + tempAvc.ConnectorIn + "||" + tempAvc.DescriptionIn + "||" + tempAvc.ModelIn +
                            "||" + tempAvc.LocationIn + "||" + tempAvc.CableType + "||" + tempAvc.CableLength;
                        }
                        catch (Exception) { }
                    }
                    // FeatherArrowInfo labels: children whose Data1 equals the old name get their
                    // text and Data1 updated, and each '||' field of the label's own Data1 equal to
                    // the old name is rewritten, as in the other rename paths.
                    if (shape.Data2 == "FeatherArrowInfo")
                    {
                        foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                        {
                            if (inner.Data1 == avi.Sysname)
                            {
                                inner.Text = inner.Text.Replace(avi.Sysname, item.Sysname);
                                inner.Data1 = item.Sysname;
                            }
                        }
                        shape.Data1 = string.Join("||", shape.Data1.Split(new string[] { "||" }, StringSplitOptions.None).Select(x => x == avi.Sysname ? item.Sysname : x));
                    }
                }
                #endregion

                // The attribute database is renamed only when the drawing has a file path. Its
                // failures are swallowed, so drawing changes already made stay in place.
                try
                {
                    var filePath = ProjectAttributesMethods.GetActiveFilePath();
                    if (filePath != "")
                        ProjectAttributesMethods.ChangeProjectAttributeSysname(avi.Sysname, item.Sysname, filePath);
                }
                catch (Exception) { }
                // Refreshed last so both views read the page after every shape write above.
                acvm.GalririoCablesUpdate(_app.ActivePage);
                pavm.ProjectAttributeVMUpdate(aivm.GalririoItems.ToList());
            }
        }

        /// <summary>
        /// Exports the active page's cables as held by acvm; the header names include spaces to
        /// match the grid columns.
        /// </summary>
        private void ExportExcelCableListBTN_Click(object sender, RoutedEventArgs e)
        {
            var fieldNames = new List<string>();
            fieldNames.Add("CableNumber");
            fieldNames.Add("SysnameOut");
            fieldNames.Add("ConnectorOut");
            fieldNames.Add("DescriptionOut");
            fieldNames.Add("ModelOut");
            fieldNames.Add("LocationOut");
            fieldNames.Add("SysnameIn");
            fieldNames.Add("ConnectorIn");
            fieldNames.Add("DescriptionIn");
            fieldNames.Add("ModelIn");
            fieldNames.Add("LocationIn");
            fieldNames.Add("Cable Type");
            fieldNames.Add("Cable Length");
            Excel.Excel.ExportCableListSpreadSheet(acvm.GalririoCables.ToList(), fieldNames, "Cable List");
        }

        /// <summary>
        /// Deletes the selected devices and their cabling in two stages. First it collects and
        /// deletes device and chassis shapes whose stored sysname matches a selected row, clearing
        /// chassis cards once per sysname. Then it blanks every active-page connector touching a
        /// deleted sysname and deletes the cable label shapes carrying those cable numbers.
        /// </summary>
        private void DeleteDevice_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = EquipmentDatagrid.SelectedItems;
            List<string> deviceSysnames = new List<string>();
            var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
            var shapes = new List<Microsoft.Office.Interop.Visio.Shape>();

            #region Delete Devices
            var sysnames = new List<string>();
            foreach (var item in items)
            {
                GalririoItem avi = (GalririoItem)item;
                foreach (var device in devices)
                {
                    try
                    {
                        var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                        if (tempAvi.Sysname == avi.Sysname)
                        {
                            shapes.Add(device);
                            // sysnames deduplicates, so DeleteExistingCards runs once per sysname
                            // even when several shapes share it; the same list later decides which
                            // connectors are cleared.
                            if (!sysnames.Contains(tempAvi.Sysname))
                            {
                                sysnames.Add(tempAvi.Sysname);
                                DrawCardInChassis.DeleteExistingCards(tempAvi, _app);
                            }
                        }
                    }
                    catch (Exception) { }
                }

                // Delete Chassis too
                var chassis = AvicadItemsViewModel.GalririoItemsMethods.GetChassis(_app);
                // Chassis are found through GetChassis on the application rather than the active
                // page's device list; one whose sysname matches the selected row is queued with
                // the devices.
                foreach (var device in chassis)
                {
                    GalririoItem tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                    if (tempAvi.Sysname == avi.Sysname)
                    {
                        shapes.Add(device);
                    }
                }
            }

            // Shapes are deleted only after all matching is done, so the lookups above run against
            // an unchanged page.
            foreach (var shape in shapes) shape.Delete();
            #endregion

            #region Delete Cables
            var cableNumbers = new List<string>();

            // Connectors touching a deleted device are not removed. Their text and Data1 are
            // blanked, leaving a bare line with no cable record, and their cable numbers are kept
            // to find the label shapes.
            var cables = GalririoCablesViewModel.GalririoCablesMethods.GetShapes(_app.ActivePage);

            foreach (var cable in cables)
            {
                var tempCable = new GalririoCable(cable);
                if (sysnames.Contains(tempCable.SysnameIn) || sysnames.Contains(tempCable.SysnameOut))
                {
                    cableNumbers.Add(tempCable.CableNumber);
                    cable.Text = "";
                    cable.Data1 = "";
                }
            }

            var shapesInPage = _app.ActivePage.Shapes;
            var deleteMe = new List<Microsoft.Office.Interop.Visio.Shape>();
            // Label shapes are those with Data1 'Cable' whose text equals one of the collected
            // cable numbers; they are gathered first and deleted afterwards.
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapesInPage)
            {
                if (shape.Data1 == "Cable" && cableNumbers.Contains(shape.Text))
                {
                    deleteMe.Add(shape);
                }
            }
            foreach (var shape in deleteMe)
            {
                shape.Delete();
            }
            #endregion

            // Both grids are reloaded from the active page; the attribute view is not refreshed
            // here.
            aivm.AvicadItemsUpdate(_app.ActivePage);
            acvm.GalririoCablesUpdate(_app.ActivePage);

        }

        /// <summary>
        /// Removes the selected cables by number. Connectors with a matching record are blanked,
        /// and deleted outright when their Data2 mentions Feather or Arrow. Label shapes with Data1
        /// Cable, Feather, Arrow, Hexagon or Rectangle and matching text are deleted. All deletions
        /// happen after every page has been scanned.
        /// </summary>
        private void DeleteCables_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = CableListDatagrid.SelectedItems;
            List<string> cableNumbers = new List<string>();
            foreach (var item in items)
            {
                GalririoCable avc = (GalririoCable)item;
                cableNumbers.Add(avc.CableNumber);
            }
            var pages = new List<Microsoft.Office.Interop.Visio.Page>();
            // With MultipageProject set, every page of the active document is scanned, so the same
            // cable number on another page is removed too; otherwise only the active page is
            // scanned.
            if (Properties.Settings.Default.MultipageProject)
            {
                foreach (Microsoft.Office.Interop.Visio.Page page in _app.ActiveDocument.Pages) pages.Add(page);
            }
            else
            {
                pages.Add(_app.ActivePage);
            }

            var deleteThese = new List<Microsoft.Office.Interop.Visio.Shape>();

            foreach (var page in pages)
            {
                var cables = GalririoCablesViewModel.GalririoCablesMethods.GetShapes(page);
                foreach (Microsoft.Office.Interop.Visio.Shape shape in cables)
                {
                    GalririoCable tempCable = new GalririoCable(shape);
                    if (cableNumbers.Contains(tempCable.CableNumber))
                    {
                        shape.Text = "";
                        shape.Data1 = "";
                        // A connector whose Data2 mentions Feather or Arrow is queued for
                        // deletion; any other matching connector stays on the page as a blank
                        // line.
                        if ((shape.Data2.Contains("Feather")) || (shape.Data2.Contains("Arrow")))
                        {
                            try
                            {
                                deleteThese.Add(shape);
                            }
                            catch (Exception) { }
                        }
                    }
                }

                var shapesInPage = page.Shapes;
                foreach (Microsoft.Office.Interop.Visio.Shape shape in shapesInPage)
                {
                    if ((shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" || shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle") && cableNumbers.Contains(shape.Text))
                    {
                        deleteThese.Add(shape);
                    }
                }
            }

            foreach (var shape in deleteThese)
            {
                shape.Delete();
            }

            // Only the active page's cable grid is reloaded, even when other pages were changed.
            acvm.GalririoCablesUpdate(_app.ActivePage);
        }

        private void Assign_ShowGUI_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Assign_ScanAgain_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeleteAssignment_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Assignment_Datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void MarkAgain_Click(object sender, RoutedEventArgs e)
        {
        }

        private void EquipmentDatagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Mirrors the grid selection in Visio. Each connector whose parsed cable number equals the
        /// selected row's is selected after deselecting everything, so when several match, the last
        /// one ends up as the only selection. A cleared grid selection leaves Visio untouched.
        /// </summary>
        private void CableListDatagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GalririoCable avcable = (GalririoCable)CableListDatagrid.SelectedItem;
            if (avcable == null) return;
            var shapes = GalririoCablesViewModel.GalririoCablesMethods.GetShapes(_app.ActivePage);
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapes)
            {
                GalririoCable tempAv = new GalririoCable(shape);
                if (avcable.CableNumber == tempAv.CableNumber)
                {
                    _app.ActiveWindow.Select(shape, (short)Microsoft.Office.Interop.Visio.VisSelectArgs.visDeselectAll);
                    _app.ActiveWindow.Select(shape, (short)Microsoft.Office.Interop.Visio.VisSelectArgs.visSelect);
                }
            }
        }

        private void ChangeRackProperties_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the clicked link through Process.Start with its absolute URI, so the system's
        /// default handler decides what opens.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }

        #region Project Attributes
        /// <summary>
        /// Saves the values edited on MainCanvas for the selected attribute row into the active
        /// drawing's database folder. With no row selected, pai is null and reading Sysname throws.
        /// That and any save failure are reported in a message box instead of escaping.
        /// </summary>
        private void SaveParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dbPath = ProjectAttributesMethods.GetActiveFilePath();
                var pai = (ProjectAttributeItem)ProjectAttributesDataGrid.SelectedItem;
                ManufacturerLabel.Content = pai.Sysname;
                ProjectAttributesMethods.SaveParameters(MainCanvas, dbPath, pai);
                MessageBox.Show("Parameters saved");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Something went wrong! \n" + ex.Message);
            }
        }

        /// <summary>
        /// Ensures the parameter table exists, opens the parameter list dialog modally, then
        /// redraws the canvas so parameters added in the dialog appear.
        /// CreateProjectAttributesDataBase runs before the empty-path check, so it is called even
        /// when the drawing has no file path.
        /// </summary>
        private void ShowParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            var dbPath = ProjectAttributesMethods.GetActiveFilePath();
            ProjectAttributesMethods.CreateProjectAttributesDataBase(dbPath);
            if (dbPath == "") return;
            // dbPath names a folder, and the database file GalririoParameters.sqlite3 lives inside
            // it. CREATE TABLE IF NOT EXISTS leaves an existing table and its rows alone.
            SQLiteMethods.RunQuery("Data Source=" + dbPath + "\\GalririoParameters.sqlite3", "CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");

            ParametersList pl = new ParametersList(dbPath, "GalririoParameters.sqlite3");
            pl.ShowDialog();

            try
            {
                ProjectAttributesMethods.DrawOnCanvas(MainCanvas, ManufacturerLabel, dbPath, ProjectAttributesDataGrid);
            }
            catch (Exception es)
            {
                MessageBox.Show(es.Message);
            }
        }

        /// <summary>
        /// Redraws the attribute editor for the newly selected row. It does nothing when the
        /// drawing has no file path, and drawing errors are shown rather than thrown.
        /// </summary>
        private void ProjectAttributesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dbPath = ProjectAttributesMethods.GetActiveFilePath();
            if (dbPath == "") return;
            try
            {
                ProjectAttributesMethods.DrawOnCanvas(MainCanvas, ManufacturerLabel, dbPath, ProjectAttributesDataGrid);
            }
            catch (Exception es)
            {
                MessageBox.Show(es.Message);
            }
        }

        /// <summary>
        /// Exports every row in the grid's Items collection, in its current view order, not just
        /// the selected rows; the drawing's folder is passed as the target path.
        /// </summary>
        private void ExportExcelBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var items = ProjectAttributesDataGrid.Items;
                var list = new List<ProjectAttributeItem>();

                foreach (var x in items)
                {
                    list.Add((ProjectAttributeItem)x);
                }
                var path = ProjectAttributesMethods.GetActiveFilePath();
                if (path == "") return;

                ProjectAttributesExcel.ExportToExcelProjectAttributes(list, path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Parameters

        /// <summary>
        /// Unlike the attribute tab, the parameter canvas is drawn from a fixed shared folder
        /// rather than the active drawing's folder.
        /// </summary>
        private void ParametersDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var dbPath = @"C:\Users\Public\SharedLibrary";
                Parameters.Static.ParametersMethods.DrawParametersOnCanvas(MainCanvasParameters, ManufacturerLabelParameters, dbPath, ParametersDataGrid);
            }
            catch (Exception es)
            {
                MessageBox.Show(es.Message);
            }
        }
        #endregion

        /// <summary>
        /// Hands the selected rows' sysnames to a non-modal AttributesToExport window, then closes
        /// this one; the new window keeps running after this window is gone.
        /// </summary>
        private void DrawProjectAttributeTable_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            var sysnames = new List<string>();
            foreach (ProjectAttributeItem pai in ProjectAttributesDataGrid.SelectedItems)
            {
                sysnames.Add(pai.Sysname);
            }
            var dbPath = ProjectAttributesMethods.GetActiveFilePath();

            AttributesToExport ate = new AttributesToExport(dbPath, sysnames);
            ate.Show();

            this.Close();
        }

        /// <summary>
        /// Sends only rows of Type Device to the modal replacement dialog while this window is
        /// hidden. Afterwards it reloads the equipment and cable grids from the active page and
        /// shows the window again.
        /// </summary>
        private void ReplaceDevices_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            System.Collections.IList items = EquipmentDatagrid.SelectedItems;
            List<GalririoItem> list = new List<GalririoItem>();
            foreach (GalririoItem item in items)
            {
                if (item.Type == "Device")
                {
                    list.Add(item);
                }
            }
            AadbReplaceDevices ard = new AadbReplaceDevices(list);
            ard.ShowDialog();

            aivm.AvicadItemsUpdate(_app.ActivePage);
            acvm.GalririoCablesUpdate(_app.ActivePage);
            this.Show();
        }

        /// <summary>
        /// Returns, in millimetres, the width of the first child whose bounding box is at least 32
        /// mm wide, or 0 when none is. MmToInches(32) is 32 / 25.4 ≈ 1.25984 in, and both sides are
        /// rounded to five decimals before comparing. A 1.5 in child gives 1.5 × 25.4 = 38.1.
        /// </summary>
        private double GetDeviceWidth(Microsoft.Office.Interop.Visio.Shape shape)
        {
            double BlockWidth = 0;
            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
            {
                double iTop, iRight, iBottom, iLeft;
                double minWidth = MmToInches(32);
                inner.BoundingBox(1, out iLeft, out iTop, out iRight, out iBottom);
                if (Math.Round(Math.Abs(iLeft - iRight), 5) >= Math.Round(minWidth, 5))
                {
                    BlockWidth = Math.Abs(iLeft - iRight) * 25.4;
                    break;
                }
            }
            return BlockWidth;
        }

        /// <summary>
        /// Same search as GetDeviceWidth, but only over children whose iTop and iBottom are equal,
        /// which are zero-height lines, and with an 8 mm threshold (8 / 25.4 ≈ 0.31496 in). A 0.5
        /// in line returns 12.7; 0 means no such line.
        /// </summary>
        private double GetPanelWidth(Microsoft.Office.Interop.Visio.Shape shape)
        {
            double BlockWidth = 0;
            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
            {
                double iTop, iRight, iBottom, iLeft;
                double minWidth = MmToInches(8);
                inner.BoundingBox(1, out iLeft, out iTop, out iRight, out iBottom);
                if (Math.Round(iTop, 5) == Math.Round(iBottom, 5))
                {
                    if (Math.Round(Math.Abs(iLeft - iRight), 5) >= Math.Round(minWidth, 5))
                    {
                        BlockWidth = Math.Abs(iLeft - iRight) * 25.4;
                        break;
                    }
                }
            }
            return BlockWidth;
        }

        /// <summary>
        /// Among children at least 32 mm wide, returns the iLeft and iTop of the one with the
        /// largest iTop. ElementAt(0) throws on an empty list. The export calls this only after
        /// GetDeviceWidth has found a child over the same threshold, so a point exists there.
        /// </summary>
        private GalririoPoint GetTopLine(Microsoft.Office.Interop.Visio.Shape shape)
        {
            var points = new List<GalririoPoint>();
            double iTop, iRight, iBottom, iLeft;
            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
            {
                double minWidth = MmToInches(32);
                inner.BoundingBox(1, out iLeft, out iTop, out iRight, out iBottom);
                if (Math.Round(Math.Abs(iLeft - iRight), 5) >= Math.Round(minWidth, 5))
                {
                    points.Add(new GalririoPoint(iLeft, iTop));
                }
            }
            return points.OrderByDescending(x => x.Y).ElementAt(0);
        }

        /// <summary>
        /// Gap in millimetres between the two largest iTop values among children at least 32 mm
        /// wide, rounded. Values 5.0 and 3.5 in give 1.5 × 25.4 = 38.1, returned as 38. With fewer
        /// than two such children, ElementAt(1) throws to the caller.
        /// </summary>
        private double GetBlockHeight(Microsoft.Office.Interop.Visio.Shape shape)
        {
            var points = new List<GalririoPoint>();
            double iTop, iRight, iBottom, iLeft;
            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
            {
                double minWidth = MmToInches(32);
                inner.BoundingBox(1, out iLeft, out iTop, out iRight, out iBottom);
                if (Math.Round(Math.Abs(iLeft - iRight), 5) >= Math.Round(minWidth, 5))
                {
                    points.Add(new GalririoPoint(iLeft, iTop));
                }
            }
            return Math.Round(Math.Abs(points.OrderByDescending(x => x.Y).ElementAt(0).Y - points.OrderByDescending(x => x.Y).ElementAt(1).Y) * 25.4);
        }

        /// <summary>
        /// Finds connector stubs and names them from nearby text. The first pass keeps, in child
        /// order, every child whose text is neither blank nor the sysname; these texts are read in
        /// pairs. The second pass treats a child as a stub when its iTop equals iBottom and its
        /// width rounds to 6 mm (0.23622 in). IsNormalPosition picks the side: those it accepts go
        /// to the right-side lists, the rest to the left.
        /// </summary>
        private void GetConnectors(Microsoft.Office.Interop.Visio.Shape shape, Microsoft.Office.Interop.Visio.Shapes shapes, GalririoItem avi, Microsoft.Office.Interop.Visio.Application app,
            out List<string> leftSideConns, out List<string> rightSideConns, out List<GalririoPoint> leftSideCoordinates, out List<GalririoPoint> rightSideCoordinates)
        {
            leftSideConns = new List<string>();
            rightSideConns = new List<string>();
            leftSideCoordinates = new List<GalririoPoint>();
            rightSideCoordinates = new List<GalririoPoint>();

            var descriptionObjects = new List<Microsoft.Office.Interop.Visio.Shape>();

            foreach (Microsoft.Office.Interop.Visio.Shape inner in shapes)
            {
                if (inner.Text == "" || inner.Text == avi.Sysname)
                {
                    continue;
                }
                else
                    descriptionObjects.Add(inner);
            }

            double outerLeft, outerBottom, outerRight, outerTop;
            shape.BoundingBox(1, out outerLeft, out outerBottom, out outerRight, out outerTop);

            var descriptionRows = descriptionObjects.Select(x => x.Text);

            int k = 0;
            foreach (Microsoft.Office.Interop.Visio.Shape inner in shapes)
            {
                double iLeft, iTop, iRight, iBottom;
                inner.BoundingBox(1, out iLeft, out iTop, out iRight, out iBottom);
                var innerWidth = iRight - iLeft;
                var stubWidth = MmToInches(6);
                if (iTop != iBottom || Math.Round(innerWidth, 5) != Math.Round(stubWidth, 5))
                {
                    continue;
                }
                else
                {
                    try
                    {
                        // The side test uses a point offset by both outer bounds, but the stored
                        // coordinates add only the outer left. Y stays the child's own iTop, the
                        // same kind of value GetTopLine returns, so the caller's distance
                        // subtraction compares like with like.
                        var connectorPoint = new GalririoPoint(outerLeft + iLeft, outerBottom + iTop);
                        var isNormal = StaticGeometry.IsNormalPosition(shape, connectorPoint, app);
                        string layerName = "";
                        try
                        {
                            // The stub's first layer becomes its name prefix; a stub with no layer
                            // throws here and gets an empty prefix instead.
                            layerName = inner.Layer[1].Name;
                        }
                        catch (Exception)
                        {
                            layerName = "";
                        }
                        if (isNormal)
                        {
                            connectorPoint = new GalririoPoint(outerLeft + iRight, iTop);
                            // The k-th stub is named layer:1_text[k+1](text[k]\ and k then moves
                            // on by two. With texts HDMI, In 1, SDI, In 2 and two stubs on layer
                            // VideoD, the names are 'VideoD:1_In 1(HDMI\' and 'VideoD:1_In
                            // 2(SDI\'. If the texts run out, ElementAt throws and the catch skips
                            // that stub without moving k.
                            var foundConn = layerName + ":" + "1" + "_" + descriptionRows.ElementAt((k + 1)) + "(" + descriptionRows.ElementAt((k)) + @"\";
                            rightSideConns.Add(foundConn);
                            rightSideCoordinates.Add(connectorPoint);
                        }
                        else
                        {
                            connectorPoint = new GalririoPoint(outerLeft + iLeft, iTop);
                            var foundConn = layerName + ":" + "1" + "_" + descriptionRows.ElementAt((k + 1)) + "(" + descriptionRows.ElementAt((k)) + @"\";
                            leftSideConns.Add(foundConn);
                            leftSideCoordinates.Add(connectorPoint);
                        }

                        k = k + 2;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one coordinate table for CAD/BIM use and writes it to a 'Coordinates' sheet. Pass
        /// one turns device-like shapes on the active page into positioned rows with widths,
        /// connectors and options. Pass two turns connectors and unlabelled shapes into numbered
        /// vertex rows and sets FeatherArrowInfo label rows aside. Pass three adds a row per marked
        /// shape followed by its label rows. Every length is inches × 25.4, i.e. millimetres.
        /// </summary>
        private void ExportToCadRevitEquipmentBTN_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Office.Interop.Visio.Shapes shapes = _app.ActivePage.Shapes;
            var avcis = new List<GalririoItemCoordinates>();
            // A fresh application reference is fetched and passed to the geometry helpers, while
            // shapes come from _app's active page.
            var app = m_getVisio();

            int i = 1;

            #region Read Equipment Data
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapes)
            {
                // Any failure inside this block drops the whole shape. A shape that yields no
                // deviceObjects fails at ElementAt(0) below, so only shapes with at least one
                // qualifying child become rows.
                try
                {
                    var avi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(shape);
                    var aci = new GalririoItemCoordinates();
                    aci.Item = avi;

                    #region Layers
                    var layers = GetLayers();
                    var filters = new List<string>();
                    var deviceObjects = new List<Microsoft.Office.Interop.Visio.Shape>();
                    double blockWidth = 0;
                    double panelWidth = 0;
                    foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                    {
                        try
                        {
                            double ileft, itop, iright, ibottom;
                            inner.BoundingBox(1, out ileft, out itop, out iright, out ibottom);
                            // For devices, the child whose width equals the block width is taken
                            // as the body outline. Connectors, their distances from the top line
                            // and the block height are computed when that child is found; if
                            // several children match, the last one's results stand.
                            if (avi.Type == "Device")
                            {
                                blockWidth = Math.Round(GetDeviceWidth(shape));
                                if (blockWidth == 0)
                                {

                                }
                                else
                                {
                                    // blockWidth is rounded to whole millimetres before being
                                    // converted back, so it is compared as, for example, 38 / 25.4
                                    // = 1.49606 in against the child's width rounded to five
                                    // decimals.
                                    if (Math.Round(MmToInches(blockWidth), 5) == Math.Round(iright - ileft, 5))
                                    {
                                        deviceObjects.Add(inner);
                                        GetConnectors(shape, shape.Shapes, avi, app, out var leftconns, out var rightconns, out var leftsideCoordinates, out var rightsideCoordinates);
                                        var toppoint = GetTopLine(shape);
                                        var lDistances = new List<double>();
                                        foreach (var lscor in leftsideCoordinates)
                                        {
                                            // Each connector's distance below the top line in
                                            // millimetres, less 1, rounded: 0.5 in below gives
                                            // 12.7 − 1 = 11.7, stored as 12.
                                            var tempdist = Math.Abs(lscor.Y - toppoint.Y) * 25.4 - 1;
                                            lDistances.Add(Math.Round(tempdist));
                                        }
                                        var rDistances = new List<double>();
                                        foreach (var rscor in rightsideCoordinates)
                                        {
                                            var tempdist = Math.Abs(rscor.Y - toppoint.Y) * 25.4 - 1;
                                            rDistances.Add(Math.Round(tempdist));
                                        }
                                        // Left-side stubs are exported as inputs and right-side
                                        // stubs as outputs, each with its distances list in
                                        // matching order.
                                        aci.ConnectorsIn = leftconns;
                                        aci.ConnectorsOut = rightconns;
                                        aci.ConnectorsInDistances = lDistances;
                                        aci.ConnectorsOutDistances = rDistances;
                                        aci.BlockHeight = GetBlockHeight(shape);
                                    }
                                }
                            }
                            if (avi.Type == "Rack")
                            {
                                deviceObjects.Add(inner);
                            }
                            // For chassis, the export row's Description is replaced by the Rack
                            // value; because aci.Item is avi, the change is made on that same
                            // object.
                            if (avi.Type == "Chassis")
                            {
                                aci.Item.Description = avi.Rack;
                                deviceObjects.Add(inner);
                            }
                            #region PatchPanel
                            if (avi.Type == "Patch Panel")
                            {
                                // Panels whose Rack is 'Rack' are not measured and add no child
                                // here, so deviceObjects stays empty and the shape is dropped at
                                // ElementAt(0).
                                if (avi.Rack != "Rack")
                                {
                                    panelWidth = Math.Round(GetPanelWidth(shape));
                                    if (panelWidth == 0)
                                    {

                                    }
                                    else
                                    {
                                        // When a child's width matches the panel width, Note is
                                        // appended once to the sysname after '|||', so 'PP1' with
                                        // note 'A' becomes 'PP1|||A'. Since aci.Item is avi, the
                                        // export row and the option lookups below use the combined
                                        // name.
                                        if (Math.Round(MmToInches(panelWidth), 5) == Math.Round(iright - ileft, 5))
                                        {
                                            if (deviceObjects.Count == 0) avi.Sysname = avi.Sysname + @"|||" + avi.Note;
                                            deviceObjects.Add(inner);
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region TerminationPanel
                            if (avi.Type == "Termination Panel")
                            {
                                if (avi.Rack != "Rack")
                                {
                                    panelWidth = Math.Round(GetPanelWidth(shape));
                                    if (panelWidth == 0)
                                    {

                                    }
                                    else
                                    {
                                        if (Math.Round(MmToInches(panelWidth), 5) == Math.Round(iright - ileft, 5))
                                        {
                                            if (deviceObjects.Count == 0) avi.Sysname = avi.Sysname + @"|||" + avi.Note;
                                            deviceObjects.Add(inner);
                                        }
                                    }
                                }
                            }
                            #endregion
                            // Filters collect each child's first layer once, in order of first
                            // appearance, and only when it is one of GetLayers' names. A child
                            // without layers throws here; the per-child catch absorbs it after the
                            // type branches have already run.
                            Microsoft.Office.Interop.Visio.Layer innerLayer = inner.Layer[1];
                            if (!filters.Contains(innerLayer.Name))
                            {
                                if (layers.Contains(innerLayer.Name))
                                {
                                    filters.Add(innerLayer.Name);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                    #endregion
                    // Types that do not measure a width keep 0 in both fields.
                    aci.BlockWidth = blockWidth;
                    aci.PanelWidth = panelWidth;

                    aci.Filters = filters;

                    #region Transform Size and Location RU
                    // Position comes from the first qualifying child and the outer shape's bounds:
                    // X = (outerLeft + innerLeft) × 25.4 + 16 and Y = (outerBottom + innerTop) ×
                    // 25.4. For outerLeft 2 and innerLeft 0.1, X = 2.1 × 25.4 + 16 = 69.34.
                    var deviceObject = deviceObjects.ElementAt(0);
                    double innerLeft, innerBottom, innerRight, innerTop;
                    deviceObject.BoundingBox(1, out innerLeft, out innerBottom, out innerRight, out innerTop);
                    double outerLeft, outerBottom, outerRight, outerTop;
                    shape.BoundingBox(1, out outerLeft, out outerBottom, out outerRight, out outerTop);
                    double newEnd1X, newEnd1Y;
                    deviceObject.XYToPage(innerRight, innerBottom, out newEnd1X, out newEnd1Y);
                    aci.X = ((outerLeft + innerLeft) * 25.4) + 16;
                    aci.Y = (outerBottom + innerTop) * 25.4;
                    // Chassis rows have (outerTop − outerBottom) × 25.4 subtracted from their Y.
                    if (avi.Type == "Chassis")
                    {
                        aci.Y = aci.Y - ((outerTop - outerBottom) * 25.4);
                    }
                    #endregion

                    // The shape's row goes in before its option rows, so options follow their
                    // parent in the sheet.
                    avcis.Add(aci);
                    #region Hard Options
                    // Each hard option becomes its own row carrying the parent's Manufacturer,
                    // Type 'Hard Option', Quantity '1' and the option as Model. It has no filters,
                    // and X and Y are left at their defaults. A null Value adds nothing.
                    var hardOptions = CYROTRO.Additional.VisioOptionClass.GetHardOptionsData(shape, aci.Item.Sysname);

                    if (hardOptions.Value != null)
                    {
                        foreach (var hardOption in hardOptions.Value)
                        {
                            var hoItem = new GalririoItem();
                            hoItem.Description = "";
                            hoItem.IP = "";
                            hoItem.Location = "";
                            hoItem.Manufacturer = aci.Item.Manufacturer;
                            hoItem.Note = "";
                            hoItem.Power = "";
                            hoItem.Quantity = "1";
                            hoItem.Rack = "";
                            hoItem.Sysname = "";
                            hoItem.Type = "Hard Option";
                            hoItem.Model = hardOption;

                            var hoItemCoordinates = new GalririoItemCoordinates();
                            hoItemCoordinates.Item = hoItem;
                            hoItemCoordinates.Filters = new List<string>();
                            avcis.Add(hoItemCoordinates);
                        }
                    }
                    #endregion
                    #region Soft Options
                    // Soft options follow the same pattern with Type 'Soft Option'.
                    var softOptions = CYROTRO.Additional.VisioOptionClass.GetSoftOptionsData(shape, aci.Item.Sysname);

                    if (softOptions.Value != null)
                    {
                        foreach (var softOption in softOptions.Value)
                        {
                            var soItem = new GalririoItem();
                            soItem.Description = "";
                            soItem.IP = "";
                            soItem.Location = "";
                            soItem.Manufacturer = aci.Item.Manufacturer;
                            soItem.Note = "";
                            soItem.Power = "";
                            soItem.Quantity = "1";
                            soItem.Rack = "";
                            soItem.Sysname = "";
                            soItem.Type = "Soft Option";
                            soItem.Model = softOption;

                            var soItemCoordinates = new GalririoItemCoordinates();
                            soItemCoordinates.Item = soItem;
                            soItemCoordinates.Filters = new List<string>();
                            avcis.Add(soItemCoordinates);
                        }
                    }
                    #endregion
                }
                catch (Exception) { }

            }
            #endregion
            // i now numbers connector sections and rectangle paths; list holds FeatherArrowInfo
            // rows until their marked shapes are found in the last pass.
            i = 1;
            var list = new List<GalririoItemCoordinates>();
            /////Get Data for CableConnectors
            #region Cable Connectors
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapes)
            {
                try
                {
                    //////Connector Cables
                    if (shape.NameU.Contains("connector"))
                    {
                        // Connector shapes become vertex rows. The begin point is read in internal
                        // units (inches) and added in millimetres; each geometry row yields one
                        // output row when it supplied both an X and a Y cell. Sysname is the
                        // section counter and Description the row, so counter 7 and row 3 give
                        // '007' and '03'. Shapes whose NameU contains 'connector' never reach the
                        // rectangle branch.
                        var xBegin = shape.get_CellsU("BeginX").ResultIU;
                        var yBegin = shape.get_CellsU("BeginY").ResultIU;

                        short sectionCount = shape.GeometryCount;
                        // xOffset and yOffset hold the negated X1 and Y1 values, so later points are
                        // measured relative to the first point.
                        double xOffset = 0;
                        double yOffset = 0;
                        for (short section = 0; section < sectionCount; section++)
                        {
                            short rowCount = shape.get_RowCount((short)(section + 10));

                            for (short row = 0; row < rowCount; row++)
                            {
                                short cellCount = shape.get_RowsCellCount((short)(section + 10), row);

                                bool xWritten = false;
                                bool yWritten = false;

                                var tempOb = new GalririoItemCoordinates();

                                for (short cell = 0; cell < cellCount; cell++)
                                {
                                    Microsoft.Office.Interop.Visio.Cell iterator = shape.get_CellsSRC((short)(section + 10), row, cell);
                                    var aiTemp = new GalririoItem();
                                    aiTemp.Type = "Cable";
                                    aiTemp.Sysname = i.ToString("D3");
                                    aiTemp.Description = row.ToString("D2");
                                    aiTemp.Manufacturer = "";
                                    aiTemp.Model = "";
                                    aiTemp.Note = "";
                                    aiTemp.Power = "";
                                    aiTemp.Location = "";
                                    aiTemp.IP = "";
                                    tempOb.Item = aiTemp;
                                    tempOb.Filters = new List<string>();
                                    Regex xCellPattern = new Regex(@"(.+)(.)([X])(\d+)");
                                    MatchCollection matchesx = xCellPattern.Matches(iterator.Name);
                                    if (matchesx.Count > 0)
                                    {

                                        var tempString = iterator.FormulaU;
                                        // The number before the first space is parsed, shifted by
                                        // the first point, and converted only if the formula
                                        // mentions 'in'. With X1 '0.5 in', X2 '2 in' and BeginX 3,
                                        // row 1 gives 0 + 76.2 = 76.2 and row 2 gives (2 − 0.5) ×
                                        // 25.4 + 76.2 = 114.3.
                                        var tempX = GetDouble(tempString.Split(' ')[0], 0);
                                        if (iterator.Name.Contains("X1"))
                                        {
                                            xOffset = 0 - tempX;
                                        }
                                        tempX = tempX + xOffset;
                                        if (tempString.Contains("in"))
                                        {
                                            tempX = tempX * 25.4;
                                        }
                                        tempOb.X = tempX + (xBegin * 25.4);
                                        xWritten = true;
                                    }
                                    Regex yCellPattern = new Regex(@"(.+)(.)([Y])(\d+)");
                                    MatchCollection matchesy = yCellPattern.Matches(iterator.Name);
                                    if (matchesy.Count > 0)
                                    {
                                        var tempString = iterator.FormulaU;
                                        var tempY = GetDouble(tempString.Split(' ')[0], 0);
                                        if (iterator.Name.Contains("Y1"))
                                        {
                                            yOffset = 0 - tempY;
                                        }
                                        tempY = tempY + yOffset;
                                        if (tempString.Contains("in"))
                                        {
                                            tempY = tempY * 25.4;
                                        }
                                        tempOb.Y = tempY + (yBegin * 25.4);
                                        yWritten = true;
                                    }
                                }

                                // A row missing either coordinate is discarded; tempOb is
                                // recreated per row, so nothing carries into the next one.
                                if ((xWritten) && (yWritten))
                                {

                                    avcis.Add(tempOb);
                                    xWritten = false;
                                    yWritten = false;
                                }
                            }
                            i++;
                        }
                    }
                    //////Rectangle Cables
                    else if (string.IsNullOrEmpty(shape.Data1) && IsRectangle(shape))
                    {
                        // Any shape with empty Data1 that IsRectangle accepts, which includes
                        // every shape with positive width and height, is exported path by path.
                        // Points(0.0) returns flat x, y pairs in inches. Short lists become one
                        // row per point, with Description set to the index of the x value (00, 02,
                        // 04 ...). Longer lists fall back to the four corners plus the first
                        // again, giving five rows 00 to 04. i advances per path.
                        foreach (Microsoft.Office.Interop.Visio.Path path in shape.Paths)
                        {
                            System.Array pointsArray;
                            path.Points(0.0, out pointsArray);
                            // Fewer than 20 values means at most nine points; a closed path of
                            // five points (10 values) gives rows 00, 02, 04, 06 and 08.
                            if (pointsArray.Length > 0 && (pointsArray.Length < 20))
                            {
                                for (int index = 0; index < pointsArray.Length; index += 2)
                                {
                                    var tempOb = new GalririoItemCoordinates();
                                    var aiTemp = new GalririoItem();
                                    aiTemp.Type = "Cable";
                                    aiTemp.Sysname = i.ToString("D3");
                                    aiTemp.Description = index.ToString("D2");
                                    aiTemp.Manufacturer = "";
                                    aiTemp.Model = "";
                                    aiTemp.Note = "";
                                    aiTemp.Power = "";
                                    aiTemp.Location = "";
                                    aiTemp.IP = "";
                                    tempOb.X = Convert.ToDouble(pointsArray.GetValue(index)) * 25.4;
                                    tempOb.Y = Convert.ToDouble(pointsArray.GetValue(index + 1)) * 25.4;
                                    tempOb.Item = aiTemp;
                                    tempOb.Filters = new List<string>();
                                    avcis.Add(tempOb);
                                }
                            }
                            else
                            {
                                var rv = GetRectangleVertices(shape);

                                if (rv.Count > 0)
                                {
                                    // Repeating the first corner closes the outline, so the last
                                    // row equals the first.
                                    rv.Add(rv[0]);

                                    for (int j = 0; j < rv.Count; j++)
                                    {
                                        var tempOb = new GalririoItemCoordinates();
                                        var aiTemp = new GalririoItem();
                                        aiTemp.Type = "Cable";
                                        aiTemp.Sysname = i.ToString("D3");
                                        aiTemp.Description = j.ToString("D2");
                                        aiTemp.Manufacturer = "";
                                        aiTemp.Model = "";
                                        aiTemp.Note = "";
                                        aiTemp.Power = "";
                                        aiTemp.Location = "";
                                        aiTemp.IP = "";
                                        tempOb.X = rv[j].X * 25.4;
                                        tempOb.Y = rv[j].Y * 25.4;
                                        tempOb.Item = aiTemp;
                                        tempOb.Filters = new List<string>();
                                        avcis.Add(tempOb);
                                    }
                                }
                            }
                            i++;
                        }
                    }

                    ///////Cable Labels
                    if (shape.Data2 == "FeatherArrowInfo")
                    {
                        // Label shapes: Data1 holds the cable record, and Data3 holds 'OUT|||text'
                        // or another side marker. Without '|||' in Data3, ElementAt(1) throws and
                        // the outer catch drops the label. For OUT the leftmost child's first
                        // corner is used; otherwise the rightmost child's opposite corner. Both
                        // are offset by the shape's own bounds and given in millimetres.
                        var tempOb = new GalririoItemCoordinates();
                        var aiTemp = new GalririoItem();
                        var avcCable = new GalririoCable(shape.Data1);
                        var topOrBottom = shape.Data3.Split(new string[] { "|||" }, StringSplitOptions.None).ElementAt(0);
                        var descriptionText = shape.Data3.Split(new string[] { "|||" }, StringSplitOptions.None).ElementAt(1);
                        List<Microsoft.Office.Interop.Visio.Shape> innerShapes = new List<Microsoft.Office.Interop.Visio.Shape>();
                        var firstCorners = new List<GalririoPoint>();
                        double wtop, wright, wbottom, wleft;
                        shape.BoundingBox(1, out wleft, out wtop, out wright, out wbottom);
                        List<GalririoPoint> oppositeCorners = new List<GalririoPoint>();
                        foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                        {
                            double top, right, bottom, left;
                            inner.BoundingBox(1, out left, out top, out right, out bottom);
                            firstCorners.Add(new GalririoPoint((wleft + left) * 25.4, (wtop + top) * 25.4));
                            oppositeCorners.Add(new GalririoPoint((wleft + right) * 25.4, (wtop + bottom) * 25.4));
                        }
                        if (topOrBottom == "OUT")
                        {
                            tempOb.X = firstCorners.OrderBy(x => x.X).ElementAt(0).X;
                            tempOb.Y = firstCorners.OrderBy(x => x.X).ElementAt(0).Y;
                        }
                        else
                        {
                            tempOb.X = oppositeCorners.OrderByDescending(x => x.X).ElementAt(0).X;
                            tempOb.Y = oppositeCorners.OrderByDescending(x => x.X).ElementAt(0).Y;
                        }

                        string description = "";

                        // The anchor point is converted back to inches and tested against every
                        // shape on the page. The first device whose extents contain it supplies
                        // 'sysname description' of the connector there, and the search stops.
                        // Shapes where GetDeviceInfo or the test throws are passed over; if none
                        // contains the point, the Note stays empty.
                        foreach (Microsoft.Office.Interop.Visio.Shape pageShape in shapes)
                        {
                            double wtop1, wright1, wbottom1, wleft1;
                            pageShape.BoundingBox(1, out wleft1, out wtop1, out wright1, out wbottom1);
                            GalririoPoint connectorPoint = new GalririoPoint(tempOb.X / 25.4, tempOb.Y / 25.4);
                            try
                            {
                                var avi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(pageShape);
                                if (StaticGeometry.IsPointInsideExtends3d(connectorPoint, pageShape))
                                {
                                    pageShape.XYFromPage(connectorPoint.X, connectorPoint.Y, out double locconX, out double locconY);
                                    var ci = StaticGeometry.GetConnectorInfo(avi, pageShape, new GalririoPoint(locconX, locconY), app);
                                    description = ci.Sysname + " " + ci.Description;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        aiTemp.Sysname = avcCable.CableNumber;
                        aiTemp.Type = "FeatherArrowInfo";
                        aiTemp.Description = descriptionText;
                        aiTemp.Manufacturer = "";
                        aiTemp.Model = topOrBottom;
                        aiTemp.Note = description;
                        aiTemp.Power = "";
                        aiTemp.Location = "";
                        aiTemp.IP = "";
                        tempOb.Item = aiTemp;
                        tempOb.Filters = new List<string>();
                        // The label row waits in list and is placed after its marked shape in the
                        // next pass.
                        list.Add(tempOb);
                    }


                }
                catch (Exception) { }
            }
            #endregion
            #region Rectangle, Cable, Arrow, Feather
            foreach (Microsoft.Office.Interop.Visio.Shape shape in shapes)
            {
                // Each marked shape becomes one row positioned at its bounding-box centre: bounds
                // 1 and 3 in give (1 + 3) × 25.4 / 2 = 50.8 mm. Data1 'Cable' is exported as
                // 'Cable Label', and other marks keep their own name. The shape's text becomes
                // Sysname.
                if (shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" || shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle")
                {
                    var tempOb = new GalririoItemCoordinates();
                    var aiTemp = new GalririoItem();
                    var cableNumbers = avcis.Select(x => x.Item.Sysname).ToList();
                    if (shape.Data1 == "Cable")
                    {
                        aiTemp.Type = "Cable Label";
                    }
                    else
                    {
                        aiTemp.Type = shape.Data1;
                    }

                    aiTemp.Sysname = shape.Text;
                    aiTemp.Description = shape.Data3;
                    aiTemp.Manufacturer = "";
                    aiTemp.Model = shape.Data2;
                    aiTemp.Note = "";
                    aiTemp.Power = "";
                    aiTemp.Location = "";
                    aiTemp.IP = "";
                    tempOb.Item = aiTemp;
                    double innertop, innerright, innerbottom, innerleft;
                    shape.BoundingBox(1, out innerleft, out innertop, out innerright, out innerbottom);
                    tempOb.X = (innerleft + innerright) * 25.4 / 2;
                    tempOb.Y = (innertop + innerbottom) * 25.4 / 2;
                    tempOb.Filters = new List<string>();
                    avcis.Add(tempOb);
                    // Label rows whose cable number equals this shape's text are appended right
                    // after it. Labels with no matching marked shape are not exported, and a
                    // number shared by two marked shapes repeats its labels under each.
                    foreach (var inner in list)
                    {
                        if (inner.Item.Sysname == tempOb.Item.Sysname)
                        {
                            avcis.Add(inner);
                        }
                    }
                }
            }
            #endregion
            // Header names for the coordinate sheet; items and headers are handed to the export
            // helper together.
            var fieldNames = new List<string>();
            fieldNames.Add("Type");
            fieldNames.Add("Counter");
            fieldNames.Add("Sysname");
            fieldNames.Add("Manufacturer");
            fieldNames.Add("Model");
            fieldNames.Add("Description");
            fieldNames.Add("Filters");
            fieldNames.Add("X");
            fieldNames.Add("Y");
            fieldNames.Add("Location");
            fieldNames.Add("BlockWidth");
            fieldNames.Add("PanelWidth");
            fieldNames.Add("ConnectorsIns");
            fieldNames.Add("DistancesIns");
            fieldNames.Add("ConnectorsOuts");
            fieldNames.Add("DistancesOuts");
            fieldNames.Add("BlockHeight");
            fieldNames.Add("Note");
            Excel.Excel.ExportCoordinatesSpreadSheet(avcis, fieldNames, "Coordinates");
        }
        //Method to check if a shape is a rectangle
        private static bool IsRectangle(Microsoft.Office.Interop.Visio.Shape shape)
        {
            // A shape from the Rectangle master always counts
            if (shape.Master != null && shape.Master.NameU == "Rectangle")
            {
                return true;
            }

            // Reading the size cells can throw; such a shape is treated as not a rectangle.
            try
            {
                // Otherwise any shape with a positive width and height
                double width = shape.get_CellsU("Width").ResultIU;
                double height = shape.get_CellsU("Height").ResultIU;

                return (width > 0 && height > 0);
            }
            catch
            {
                return false;
            }
        }

        //Method to return the vertices from the chosen rectangle
        private static List<(double X, double Y)> GetRectangleVertices(Microsoft.Office.Interop.Visio.Shape shape)
        {
            // Corners come from the pin and the size: with pin (2, 1) and size 2 × 1, the list is
            // (1, 0.5), (3, 0.5), (3, 1.5), (1, 1.5), in inches. The caller repeats the first
            // corner to close the loop.
            var vertices = new List<(double X, double Y)>();

            // Get center position
            double pinX = shape.get_CellsU("PinX").ResultIU;
            double pinY = shape.get_CellsU("PinY").ResultIU;

            // Get width and height
            double width = shape.get_CellsU("Width").ResultIU;
            double height = shape.get_CellsU("Height").ResultIU;

            vertices.Add((pinX - width / 2, pinY - height / 2));
            vertices.Add((pinX + width / 2, pinY - height / 2));
            vertices.Add((pinX + width / 2, pinY + height / 2));
            vertices.Add((pinX - width / 2, pinY + height / 2));

            return vertices;
        }
        /// <summary>
        /// Method to convert a string to a double
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double GetDouble(string value, double defaultValue)
        {
            // Commas become periods, and the format forces '.' as the decimal separator, so '12,5'
            // and '12.5' both parse to 12.5 whatever the system culture. On failure, defaultValue
            // is returned.
            value = value.Replace(@",", ".");
            double result;

            //The decimal separator is set explicitly to match the replacement above.
            return double.TryParse(value, System.Globalization.NumberStyles.Any,
                new System.Globalization.NumberFormatInfo()
                {
                    NumberDecimalSeparator = @"."
                }, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Method to convert millimetres to inches
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double MmToInches(double value)
        {
            // Divides by 25.4, so the argument is in millimetres and the result in inches: 32
            // gives about 1.25984.
            return value / 25.4;
        }
        /// <summary>
        /// Method to get the different layers
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLayers()
        {
            // Layer names accepted as export filters; a new list is built on each call, which
            // happens once per shape in the export.
            var layers = new List<string>();
            layers.Add("VideoA");
            layers.Add("VideoD");
            layers.Add("AudioA");
            layers.Add("AudioD");
            layers.Add("LAN");
            layers.Add("CTRL");
            layers.Add("PWR");
            layers.Add("Sync");
            layers.Add("Fibre");
            layers.Add("Data");
            layers.Add("PoE");
            layers.Add("RF");
            layers.Add("Hybrid");
            layers.Add("Intercom");
            return layers;
        }

        private void EquipmentDatagrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Records the row's values before the edit so CellEditEnding can tell whether anything
            // changed and find the shapes by the old sysname.
            GalririoItem avi = (GalririoItem)EquipmentDatagrid.SelectedItem;
            _oldSysname = avi.Sysname;
            _oldIP = avi.IP;
            _oldLocation = avi.Location;
        }

        /// <summary>
        /// CellEditEnding runs before the cell's binding writes back, so the new value is read from
        /// the editing TextBox and copied onto the row object by hand. Branches are chosen by
        /// header text, so renaming a column header in the XAML disables its branch. A cancelled
        /// edit (Escape) writes nothing.
        /// </summary>
        private void EquipmentDatagrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Cancel) return;
            var textBox = e.EditingElement as TextBox;
            var column = e.Column;
            GalririoItem avio = (GalririoItem)EquipmentDatagrid.SelectedItem;
            string avitype = avio.Type;
            if (column.Header.ToString().Equals("Sysname"))
            {
                if (textBox.Text != _oldSysname)
                {
                    var galririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(_app.ActivePage);
                    var sysnameList = galririoItems.Select(x => x.Sysname.ToUpper()).ToList();
                    // A clash with any existing sysname on the active page, compared
                    // case-insensitively, puts the old text back into the editor and stops before
                    // anything is written.
                    if (sysnameList.Contains(textBox.Text.ToUpper()))
                    {
                        MessageBox.Show(this, "This sysname already exists", "Information");
                        textBox.Text = _oldSysname;
                        return;
                    }
                    // avi and avio are the same object, so setting Sysname here changes the grid
                    // row at once.
                    var avi = avio;
                    avi.Type = avio.Type;
                    avi.Sysname = textBox.Text;
                    var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
                    foreach (var device in devices)
                    {
                        try
                        {
                            var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                            if (tempAvi.Sysname == _oldSysname)
                            {
                                if (avi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, avi, avi.Type, tempAvi.Rack);
                                }
                                else if (avi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, avi, avi.Type, tempAvi.Rack);
                                }
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in device.Shapes)
                                {
                                    if (inner.Text == _oldSysname)
                                    {
                                        inner.Text = avi.Sysname;
                                    }
                                }
                            }
                            // When a rack is renamed, every device's Location is split on ', ' and
                            // a first part equal to the old rack name is replaced, so 'RACK1, U12'
                            // becomes 'RACK2, U12'. The Location is rewritten even when nothing
                            // matched.
                            if (avitype == "Rack")
                            {
                                var tempD = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                                List<string> devicelocations = tempD.Location.Split(new string[] { @", " }, StringSplitOptions.None).ToList();
                                if (devicelocations.ElementAt(0) == _oldSysname)
                                {
                                    devicelocations.RemoveAt(0);
                                    devicelocations.Insert(0, avi.Sysname);
                                }
                                tempD.Location = string.Join(", ", devicelocations);
                                if (tempD.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, tempD, tempD.Type, tempAvi.Rack);
                                }
                                else if (tempD.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, tempD, tempD.Type, tempAvi.Rack);
                                }
                            }
                            // Whatever the edited type, a device whose Location starts with 'old,
                            // ' has the old name replaced, and its info is then written back with
                            // its own type.
                            if (tempAvi.Location.StartsWith(_oldSysname + @", "))
                            {
                                tempAvi.Location = tempAvi.Location.Replace(_oldSysname, avi.Sysname);
                                if (tempAvi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, tempAvi, tempAvi.Type, tempAvi.Rack);
                                }
                                else if (tempAvi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, tempAvi, tempAvi.Type, tempAvi.Rack);
                                }
                            }
                            if (device.Text == _oldSysname)
                            {
                                device.Text = avi.Sysname;
                            }
                        }
                        catch (Exception) { }
                    }
                    #region Update Cards In Chassis and Chassis Properties
                    // Cards in chassis and chassis shapes are found across the application and
                    // renamed the same way. The first child label equal to the old name is
                    // changed, then the stored info is rewritten with SetDeviceInfo whatever the
                    // type.
                    var cardsInChassis = AvicadItemsViewModel.GalririoItemsMethods.GetCardsInChassis(_app);
                    foreach (Microsoft.Office.Interop.Visio.Shape card in cardsInChassis)
                    {
                        GalririoItem avic = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(card);
                        if (avic.Sysname == _oldSysname)
                        {
                            foreach (Microsoft.Office.Interop.Visio.Shape shape in card.Shapes)
                            {
                                if (shape.Text == _oldSysname)
                                {
                                    shape.Text = avi.Sysname;
                                    break;
                                }
                            }
                            avic.Sysname = avi.Sysname;
                            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(card, avic, avic.Type, avic.Rack);
                        }
                    }
                    var chassis = AvicadItemsViewModel.GalririoItemsMethods.GetChassis(_app);
                    foreach (Microsoft.Office.Interop.Visio.Shape shape in chassis)
                    {
                        GalririoItem avic = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(shape);
                        if (avic.Sysname == _oldSysname)
                        {
                            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                            {
                                if (inner.Text == _oldSysname)
                                {
                                    inner.Text = avi.Sysname;
                                    break;
                                }
                            }
                            avic.Sysname = avi.Sysname;
                            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(shape, avic, avic.Type, avic.Rack);
                        }
                    }
                    #endregion
                    // The equipment grid is reloaded as soon as device, card and chassis shapes
                    // are done; cable records follow.
                    aivm.AvicadItemsUpdate(_app.ActivePage);

                    #region Update Cable Properties
                    var pages = new List<Microsoft.Office.Interop.Visio.Page>();
                    // Cable records are renamed on every page when MultipageProject is set,
                    // otherwise on the active page only.
                    if (Properties.Settings.Default.MultipageProject)
                    {
                        foreach (Microsoft.Office.Interop.Visio.Page page in _app.ActiveDocument.Pages) pages.Add(page);
                    }
                    else
                    {
                        pages.Add(_app.ActivePage);
                    }
                    foreach (var page in pages)
                    {
                        foreach (Microsoft.Office.Interop.Visio.Shape shape in page.Shapes)
                        {
                            // Marked shapes store both cable ends in Data2 and Data3 as
                            // '|'-separated fields. Field 0 is matched whole against the old
                            // sysname, and field 4, the location, is checked for an 'old, '
                            // prefix; for racks, field 4 is checked as well. ElementAt(4) requires
                            // at least five fields in each string.
                            if (shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" || shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle")
                            {
                                if (shape.Data2.Split('|').ElementAt(0) == _oldSysname)
                                {
                                    shape.Data2 = shape.Data2.Replace(_oldSysname, avi.Sysname);
                                }
                                if (shape.Data3.Split('|').ElementAt(0) == _oldSysname)
                                {
                                    shape.Data3 = shape.Data3.Replace(_oldSysname, avi.Sysname);
                                }
                                if (shape.Data2.Split('|').ElementAt(4).Contains(_oldSysname + ", "))
                                {
                                    shape.Data2 = shape.Data2.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                }
                                if (shape.Data3.Split('|').ElementAt(4).Contains(_oldSysname + ", "))
                                {
                                    shape.Data3 = shape.Data3.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                }
                                if (avitype == "Rack")
                                {
                                    if (shape.Data2.Split('|').ElementAt(4).Contains(_oldSysname + ", "))
                                    {
                                        shape.Data2 = shape.Data2.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                    if (shape.Data3.Split('|').ElementAt(4).Contains(_oldSysname + ", "))
                                    {
                                        shape.Data3 = shape.Data3.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                }
                            }
                            // Connector records get both end sysnames and any 'old, ' location
                            // prefixes rewritten, then are rebuilt in the thirteen-field order. A
                            // record that fails to parse hits continue, which also skips the label
                            // checks below for that shape.
                            if (shape.NameU.Contains("Dynamic connector"))
                            {
                                try
                                {
                                    GalririoCable tempAvc = new GalririoCable(shape);
                                    if (tempAvc.SysnameIn == _oldSysname)
                                    {
                                        tempAvc.SysnameIn = avi.Sysname;
                                    }
                                    if (tempAvc.SysnameOut == _oldSysname)
                                    {
                                        tempAvc.SysnameOut = avi.Sysname;
                                    }
                                    if (tempAvc.LocationIn.Contains(_oldSysname + ", "))
                                    {
                                        tempAvc.LocationIn = tempAvc.LocationIn.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                    if (tempAvc.LocationOut.Contains(_oldSysname + ", "))
                                    {
                                        tempAvc.LocationOut = tempAvc.LocationOut.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                    shape.Data1 = tempAvc.CableNumber + "||" + tempAvc.SysnameOut + "||" + tempAvc.ConnectorOut + "||" + tempAvc.DescriptionOut + "||" + tempAvc.ModelOut +
                                    "||" + tempAvc.LocationOut + "||" + tempAvc.SysnameIn + "||" + tempAvc.ConnectorIn + "||" + tempAvc.DescriptionIn + "||" + tempAvc.ModelIn +
                                    "||" + tempAvc.LocationIn + "||" + tempAvc.CableType + "||" + tempAvc.CableLength;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            // FeatherArrowInfo labels: children whose Data1 equals the old name
                            // get their text and Data1 updated. Each '||' field of the label's own
                            // Data1 that equals the old name or starts with 'old, ' is then
                            // rewritten, so '007||CAM1||HDMI' becomes '007||CAM2||HDMI'.
                            if (shape.Data2 == "FeatherArrowInfo")
                            {
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                                {
                                    if (inner.Data1 == _oldSysname)
                                    {
                                        inner.Text = inner.Text.Replace(_oldSysname, avi.Sysname);
                                        inner.Data1 = avi.Sysname;
                                    }
                                }
                                List<string> data1 = shape.Data1.Split(new string[] { "||" }, StringSplitOptions.None).ToList();
                                List<string> newData1 = new List<string>();
                                foreach (var item in data1)
                                {
                                    string tempstring = item;
                                    if (item == _oldSysname)
                                    {
                                        tempstring = avi.Sysname;
                                    }
                                    if (item.StartsWith(_oldSysname + ", "))
                                    {
                                        tempstring = item.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                    newData1.Add(tempstring);
                                }
                                shape.Data1 = string.Join("||", newData1);
                            }
                            // For racks, any remaining 'old, ' in the label record is replaced
                            // wherever it sits.
                            if (avitype == "Rack")
                            {
                                if (shape.Data2 == "FeatherArrowInfo")
                                {
                                    if (shape.Data1.Contains(_oldSysname + ", "))
                                    {
                                        shape.Data1 = shape.Data1.Replace(_oldSysname + ", ", avi.Sysname + ", ");
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // Attribute rows are renamed last, from the old to the new sysname, and
                        // only for a saved drawing; errors there are ignored.
                        var filePath = ProjectAttributesMethods.GetActiveFilePath();
                        if (filePath != "")
                            ProjectAttributesMethods.ChangeProjectAttributeSysname(_oldSysname, avi.Sysname, filePath);
                    }
                    catch (Exception) { }
                    #endregion

                    acvm.GalririoCablesUpdate(_app.ActivePage);
                    pavm.ProjectAttributeVMUpdate(aivm.GalririoItems.ToList());
                }
            }
            // A Location edit writes the whole row, with its new Location, to every active-page
            // shape whose stored sysname is _oldSysname; cables and other pages are not touched.
            if (column.Header.ToString().Equals("Location"))
            {
                if (textBox.Text != _oldLocation)
                {
                    var avi = avio;
                    avi.Type = avio.Type;
                    avi.Location = textBox.Text;
                    var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
                    foreach (var device in devices)
                    {
                        try
                        {
                            var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                            if (tempAvi.Sysname == _oldSysname)
                            {
                                if (avi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, avi, avi.Type, tempAvi.Rack);
                                }
                                else if (avi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, avi, avi.Type, tempAvi.Rack);
                                }
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in device.Shapes)
                                {
                                    if (inner.Text == _oldSysname)
                                    {
                                        inner.Text = avi.Sysname;
                                    }
                                }
                            }
                            if (device.Text == avio.Sysname)
                            {
                                device.Text = avi.Sysname;
                            }
                        }
                        catch (Exception) { }
                    }
                    aivm.AvicadItemsUpdate(_app.ActivePage);
                }
            }
            // An IP edit follows the same path as Location, writing the row with its new IP to the
            // matching active-page shapes.
            if (column.Header.ToString().Equals("IP"))
            {
                if (textBox.Text != _oldIP)
                {
                    var avi = avio;
                    avi.Type = avio.Type;
                    avi.IP = textBox.Text;
                    var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
                    foreach (var device in devices)
                    {
                        try
                        {
                            var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                            if (tempAvi.Sysname == _oldSysname)
                            {
                                if (avi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, avi, avi.Type, tempAvi.Rack);
                                }
                                else if (avi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, avi, avi.Type, tempAvi.Rack);
                                }
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in device.Shapes)
                                {
                                    if (inner.Text == _oldSysname)
                                    {
                                        inner.Text = avi.Sysname;
                                    }
                                }
                            }
                            if (device.Text == avio.Sysname)
                            {
                                device.Text = avi.Sysname;
                            }
                        }
                        catch (Exception) { }
                    }
                    aivm.AvicadItemsUpdate(_app.ActivePage);
                }
            }
        }

        /// <summary>
        /// Parsed with a fallback of 32, clamped to at least 32, then saved on every keystroke. The
        /// box keeps what was typed: typing '40' passes through '4', which saves 32, then '40',
        /// which saves 40. The box can therefore show a value different from the stored one.
        /// </summary>
        private void BlockWidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double result = SQLiteMethods.GetDouble(BlockWidthTextBox.Text, 32);
            if (result < 32) result = 32;
            Properties.Settings.Default.BlockWidth = result;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Same scheme with 4 as fallback and minimum, so '2.5' is saved as 4.
        /// </summary>
        private void SpaceHeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double result = SQLiteMethods.GetDouble(SpaceHeightTextBox.Text, 4);
            if (result < 4) result = 4;
            Properties.Settings.Default.SpaceHeight = result;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saved as soon as the box is clicked; the box is two-state, so IsChecked holds a value.
        /// </summary>
        private void AddFirstLastSpaceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool result = AddFirstLastSpaceCheckBox.IsChecked.Value;
            Properties.Settings.Default.AddFirstLastSpace = result;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Panel widths use defaultPanelValue, 8, as both fallback and minimum.
        /// </summary>
        private void PatchPanelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double result = SQLiteMethods.GetDouble(PatchPanelTextBox.Text, defaultPanelValue);
            if (result < defaultPanelValue) result = defaultPanelValue;
            Properties.Settings.Default.PatchPanelWidth = result;
            Properties.Settings.Default.Save();
        }

        private void TerminationPanelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double result = SQLiteMethods.GetDouble(TerminationPanelTextBox.Text, defaultPanelValue);
            if (result < defaultPanelValue) result = defaultPanelValue;
            Properties.Settings.Default.TerminationPanelWidth = result;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Replaces the parameter table and device values in the drawing's GalririoParameters.sqlite3
        /// from a workbook. Row 1 holds headers, columns 1 to 3 hold sysname, manufacturer and
        /// model, and each column from 4 on is one parameter. Both tables are emptied and their
        /// autoincrement counters reset before refilling. If the database file does not exist,
        /// nothing is imported but 'Done' is still shown.
        /// </summary>
        private void ImportExcelBTN_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xlsx";
            dlg.Filter = "Excel documents (.xlsx)|*.xlsx";

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    SLDocument sl = new SLDocument(dlg.FileName);
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    var filePath = ProjectAttributesMethods.GetActiveFilePath();
                    ProjectAttributesMethods.CreateProjectAttributesDataBase(filePath);
                    // No drawing path means no database folder. The method returns before the wait
                    // cursor is set, and finally still clears it.
                    if (filePath == "") return;
                    Mouse.OverrideCursor = Cursors.Wait;
                    SLWorksheetStatistics stats = sl.GetWorksheetStatistics();
                    if (System.IO.File.Exists(filePath + "\\GalririoParameters.sqlite3"))
                    {
                        SQLiteMethods.RunQuery("Data Source=" + filePath + "\\GalririoParameters.sqlite3", "DELETE from Parameters");
                        SQLiteMethods.RunQuery("Data Source=" + filePath + "\\GalririoParameters.sqlite3", "DELETE FROM sqlite_sequence WHERE name='Parameters'");
                        // With the table just emptied, each header is inserted and gets ids from 1
                        // in column order. A header repeated in a later column already has an id,
                        // so dict.Add throws and is swallowed; both columns then write under the
                        // first id.
                        for (int i = 4; i <= stats.EndColumnIndex; i++)
                        {
                            var parameter = sl.GetCellValueAsString(1, i);
                            // Single quotes are doubled so the name fits inside the quoted SQL
                            // literal: Room's becomes Room''s.
                            var escapedParameter = (parameter ?? "").Replace("'", "''");
                            var query = string.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", escapedParameter);
                            try
                            {
                                var id = SQLiteMethods.ReturnValue("Data Source=" + filePath + "\\GalririoParameters.sqlite3", query);
                                if (id == "")
                                {
                                    // INSERT ... WHERE NOT EXISTS keeps each parameter name once
                                    // in the table; the id is then read back.
                                    SQLiteMethods.RunQuery("Data Source=" + filePath + "\\GalririoParameters.sqlite3", string.Format("INSERT INTO Parameters(parameter) SELECT '{0}' WHERE NOT EXISTS(SELECT 1 FROM Parameters WHERE parameter = '{0}');", escapedParameter));
                                    id = SQLiteMethods.ReturnValue("Data Source=" + filePath + "\\GalririoParameters.sqlite3", query);
                                }
                                dict.Add(parameter, id);
                            }
                            catch (Exception) { }
                        }
                        SQLiteMethods.RunQuery("Data Source=" + filePath + "\\GalririoParameters.sqlite3", "DELETE from Devices");
                        SQLiteMethods.RunQuery("Data Source=" + filePath + "\\GalririoParameters.sqlite3", "DELETE FROM sqlite_sequence WHERE name='Devices'");
                        // All value rows go through one transaction. If an exception leaves before
                        // Commit, disposing the transaction rolls the inserts back, though the
                        // DELETE statements above have already run outside it.
                        using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + filePath + "\\GalririoParameters.sqlite3"))
                        {
                            conn.Open();
                            using (var trans = conn.BeginTransaction())
                            {
                                using (var cmd = new System.Data.SQLite.SQLiteCommand(conn))
                                {
                                    // One command with named parameters is reused, with its values
                                    // rebound per cell; REPLACE INTO resolves conflicts according
                                    // to the table's constraints.
                                    cmd.CommandText = "REPLACE INTO Devices(sysname, manufacturer, model, value, parameter) VALUES (@sysname, @manufacturer, @model, @value, @parameter)";
                                    cmd.Parameters.Add(new SQLiteParameter("@sysname"));
                                    cmd.Parameters.Add(new SQLiteParameter("@manufacturer"));
                                    cmd.Parameters.Add(new SQLiteParameter("@model"));
                                    cmd.Parameters.Add(new SQLiteParameter("@value"));
                                    cmd.Parameters.Add(new SQLiteParameter("@parameter"));
                                    for (int i = 4; i <= stats.EndColumnIndex; i++)
                                    {
                                        var header = sl.GetCellValueAsString(1, i);
                                        var parameter = dict[header];
                                        for (int j = 2; j <= stats.EndRowIndex; j++)
                                        {

                                            var sysname = sl.GetCellValueAsString(j, 1);
                                            var manufacturer = sl.GetCellValueAsString(j, 2);
                                            var model = sl.GetCellValueAsString(j, 3);
                                            // A row is skipped only when sysname, manufacturer and
                                            // model are all empty; a row with just a sysname is
                                            // imported. Each parameter column is walked across
                                            // every row, so 50 rows and 10 parameter columns issue
                                            // up to 500 inserts.
                                            if ((string.IsNullOrEmpty(sysname)) && (string.IsNullOrEmpty(manufacturer)) && string.IsNullOrEmpty(model))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                ((System.Data.Common.DbParameter)cmd.Parameters["@sysname"]).Value = sysname;
                                                ((System.Data.Common.DbParameter)cmd.Parameters["@manufacturer"]).Value = manufacturer;
                                                ((System.Data.Common.DbParameter)cmd.Parameters["@model"]).Value = model;
                                                ((System.Data.Common.DbParameter)cmd.Parameters["@value"]).Value = sl.GetCellValueAsString(j, i);
                                                ((System.Data.Common.DbParameter)cmd.Parameters["@parameter"]).Value = parameter;
                                                // A failing insert is dropped, and the transaction
                                                // carries on with the next cell.
                                                try
                                                {
                                                    cmd.ExecuteNonQuery();
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                }
                                trans.Commit();
                            }
                            conn.Close();
                        }
                    }
                    // The workbook is closed without writing back to it.
                    sl.CloseWithoutSaving();
                    MessageBox.Show("Done");
                }
                catch (Exception es)
                {
                    MessageBox.Show(es.Message);
                }
                finally
                {
                    // The cursor is reset on success, failure and early return alike.
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Renames the selected device through the EnterSysname dialog, seeding it with the current
        /// name minus one trailing digit: 'CAM12' gives 'CAM1', and 'RACK' stays 'RACK'. The rest
        /// mirrors the Sysname branch of EquipmentDatagrid_CellEditEnding, with old in place of
        /// _oldSysname and type captured before renaming.
        /// </summary>
        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            GalririoItem avio = (GalririoItem)EquipmentDatagrid.SelectedItem;
            if (avio == null) return;
            string old = avio.Sysname;
            string defaultSysname = Regex.Replace(old, @"\d{1}$", "");
            string type = avio.Type;
            EnterSysname dialog = new EnterSysname(defaultSysname, _app.ActivePage);
            if (dialog.ShowDialog() == true)
            {
                var newSysname = dialog.GetSysname();
                if (newSysname != old)
                {
                    var galririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(_app.ActivePage);
                    var sysnameList = galririoItems.Select(x => x.Sysname.ToUpper()).ToList();
                    // A clash on the active page, compared case-insensitively, ends the rename
                    // before anything is written.
                    if (sysnameList.Contains(newSysname.ToUpper()))
                    {
                        MessageBox.Show(this, "This sysname already exists", "Information");
                        newSysname = old;
                        return;
                    }
                    // avi is the grid row itself, so the new name shows in the grid before the
                    // drawing is updated.
                    var avi = avio;
                    avi.Type = avio.Type;
                    avi.Sysname = newSysname;
                    var devices = AvicadItemsViewModel.GalririoItemsMethods.GetDevices(_app.ActivePage);
                    foreach (var device in devices)
                    {
                        try
                        {
                            var tempAvi = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                            if (tempAvi.Sysname == old)
                            {
                                if (avi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, avi, avi.Type, tempAvi.Rack);
                                }
                                else if (avi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, avi, avi.Type, tempAvi.Rack);
                                }
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in device.Shapes)
                                {
                                    if (inner.Text == old)
                                    {
                                        inner.Text = avi.Sysname;
                                    }
                                }
                            }
                            // Rack renames rewrite the first Location part of every device, as in
                            // the grid edit path.
                            if (type == "Rack")
                            {
                                var tempD = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(device);
                                List<string> devicelocations = tempD.Location.Split(new string[] { @", " }, StringSplitOptions.None).ToList();
                                if (devicelocations.ElementAt(0) == old)
                                {
                                    devicelocations.RemoveAt(0);
                                    devicelocations.Insert(0, avi.Sysname);
                                }
                                tempD.Location = string.Join(", ", devicelocations);
                                if (tempD.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, tempD, tempD.Type, tempAvi.Rack);
                                }
                                else if (tempD.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, tempD, tempD.Type, tempAvi.Rack);
                                }
                            }
                            if (tempAvi.Location.StartsWith(old + @", "))
                            {
                                tempAvi.Location = tempAvi.Location.Replace(old, avi.Sysname);
                                if (tempAvi.Type == "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(device, tempAvi, tempAvi.Type, tempAvi.Rack);
                                }
                                else if (tempAvi.Type != "Device")
                                {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfoPanel(device, tempAvi, tempAvi.Type, tempAvi.Rack);
                                }
                            }
                            if (device.Text == old)
                            {
                                device.Text = avi.Sysname;
                            }
                        }
                        catch (Exception) { }
                    }
                    #region Update Cards In Chassis and Chassis Properties
                    // Cards and chassis are renamed across the application, each on its first
                    // matching child label and in its stored info.
                    var cardsInChassis = AvicadItemsViewModel.GalririoItemsMethods.GetCardsInChassis(_app);
                    foreach (Microsoft.Office.Interop.Visio.Shape card in cardsInChassis)
                    {
                        GalririoItem avic = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(card);
                        if (avic.Sysname == old)
                        {
                            foreach (Microsoft.Office.Interop.Visio.Shape shape in card.Shapes)
                            {
                                if (shape.Text == old)
                                {
                                    shape.Text = avi.Sysname;
                                    break;
                                }
                            }
                            avic.Sysname = avi.Sysname;
                            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(card, avic, avic.Type, avic.Rack);
                        }
                    }
                    var chassis = AvicadItemsViewModel.GalririoItemsMethods.GetChassis(_app);
                    foreach (Microsoft.Office.Interop.Visio.Shape shape in chassis)
                    {
                        GalririoItem avic = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(shape);
                        if (avic.Sysname == old)
                        {
                            foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                            {
                                if (inner.Text == old)
                                {
                                    inner.Text = avi.Sysname;
                                    break;
                                }
                            }
                            avic.Sysname = avi.Sysname;
                            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(shape, avic, avic.Type, avic.Rack);
                        }
                    }
                    #endregion
                    aivm.AvicadItemsUpdate(_app.ActivePage);

                    #region Update Cable Properties
                    var pages = new List<Microsoft.Office.Interop.Visio.Page>();
                    // Cable records follow the MultipageProject setting, as in the grid edit path,
                    // and connector records are rebuilt in the same thirteen-field order.
                    if (Properties.Settings.Default.MultipageProject)
                    {
                        foreach (Microsoft.Office.Interop.Visio.Page page in _app.ActiveDocument.Pages) pages.Add(page);
                    }
                    else
                    {
                        pages.Add(_app.ActivePage);
                    }
                    foreach (var page in pages)
                    {
                        foreach (Microsoft.Office.Interop.Visio.Shape shape in page.Shapes)
                        {
                            if (shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" || shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle")
                            {
                                if (shape.Data2.Split('|').ElementAt(0) == old)
                                {
                                    shape.Data2 = shape.Data2.Replace(old, avi.Sysname);
                                }
                                if (shape.Data3.Split('|').ElementAt(0) == old)
                                {
                                    shape.Data3 = shape.Data3.Replace(old, avi.Sysname);
                                }
                                if (shape.Data2.Split('|').ElementAt(4).Contains(old + ", "))
                                {
                                    shape.Data2 = shape.Data2.Replace(old + ", ", avi.Sysname + ", ");
                                }
                                if (shape.Data3.Split('|').ElementAt(4).Contains(old + ", "))
                                {
                                    shape.Data3 = shape.Data3.Replace(old + ", ", avi.Sysname + ", ");
                                }
                                if (type == "Rack")
                                {
                                    if (shape.Data2.Split('|').ElementAt(4).Contains(old + ", "))
                                    {
                                        shape.Data2 = shape.Data2.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                    if (shape.Data3.Split('|').ElementAt(4).Contains(old + ", "))
                                    {
                                        shape.Data3 = shape.Data3.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                }
                            }
                            if (shape.NameU.Contains("Dynamic connector"))
                            {
                                try
                                {
                                    GalririoCable tempAvc = new GalririoCable(shape);
                                    if (tempAvc.SysnameIn == old)
                                    {
                                        tempAvc.SysnameIn = avi.Sysname;
                                    }
                                    if (tempAvc.SysnameOut == old)
                                    {
                                        tempAvc.SysnameOut = avi.Sysname;
                                    }
                                    if (tempAvc.LocationIn.Contains(old + ", "))
                                    {
                                        tempAvc.LocationIn = tempAvc.LocationIn.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                    if (tempAvc.LocationOut.Contains(old + ", "))
                                    {
                                        tempAvc.LocationOut = tempAvc.LocationOut.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                    shape.Data1 = tempAvc.CableNumber + "||" + tempAvc.SysnameOut + "||" + tempAvc.ConnectorOut + "||" + tempAvc.DescriptionOut + "||" + tempAvc.ModelOut +
                                    "||" + tempAvc.LocationOut + "||" + tempAvc.SysnameIn + "||" + tempAvc.ConnectorIn + "||" + tempAvc.DescriptionIn + "||" + tempAvc.ModelIn +
                                    "||" + tempAvc.LocationIn + "||" + tempAvc.CableType + "||" + tempAvc.CableLength;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            // Label records are rewritten field by field, matching whole old names
                            // and 'old, ' prefixes.
                            if (shape.Data2 == "FeatherArrowInfo")
                            {
                                foreach (Microsoft.Office.Interop.Visio.Shape inner in shape.Shapes)
                                {
                                    if (inner.Data1 == old)
                                    {
                                        inner.Text = inner.Text.Replace(old, avi.Sysname);
                                        inner.Data1 = avi.Sysname;
                                    }
                                }
                                List<string> data1 = shape.Data1.Split(new string[] { "||" }, StringSplitOptions.None).ToList();
                                List<string> newData1 = new List<string>();
                                foreach (var item in data1)
                                {
                                    string tempstring = item;
                                    if (item == old)
                                    {
                                        tempstring = avi.Sysname;
                                    }
                                    if (item.StartsWith(old + ", "))
                                    {
                                        tempstring = item.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                    newData1.Add(tempstring);
                                }
                                shape.Data1 = string.Join("||", newData1);
                            }
                            if (type == "Rack")
                            {
                                if (shape.Data2 == "FeatherArrowInfo")
                                {
                                    if (shape.Data1.Contains(old + ", "))
                                    {
                                        shape.Data1 = shape.Data1.Replace(old + ", ", avi.Sysname + ", ");
                                    }
                                }
                            }
                        }
                    }
                    // The attribute database rename runs last, and its failures are ignored.
                    try
                    {
                        var filePath = ProjectAttributesMethods.GetActiveFilePath();
                        if (filePath != "")
                            ProjectAttributesMethods.ChangeProjectAttributeSysname(old, avi.Sysname, filePath);
                    }
                    catch (Exception) { }
                    #endregion

                    acvm.GalririoCablesUpdate(_app.ActivePage);
                    pavm.ProjectAttributeVMUpdate(aivm.GalririoItems.ToList());
                }
            }
        }

        /// <summary>
        /// Builds a fresh view model for each page and concatenates their items. A sysname on
        /// several pages appears several times, unlike the cable export, which deduplicates.
        /// </summary>
        private void ExportAllPagesExcelEquipmentBTN_Click(object sender, RoutedEventArgs e)
        {
            var all = new List<GalririoItem>();
            foreach (Microsoft.Office.Interop.Visio.Page p in _app.ActiveDocument.Pages)
            {
                var tempVM = new AvicadItemsViewModel(p);
                all.AddRange(tempVM.GalririoItems);
            }
            var fieldNames = new List<string>();
            fieldNames.Add("Type");
            fieldNames.Add("Number");
            fieldNames.Add("Sysname");
            fieldNames.Add("Manufacturer");
            fieldNames.Add("Model");
            fieldNames.Add("Description");
            fieldNames.Add("Quantity");
            fieldNames.Add("Location");
            fieldNames.Add("Power");
            fieldNames.Add("IP");
            Excel.Excel.ExportEquipmentSpreadSheet(all, fieldNames, "Equipment List");
        }

        private void ExportAllPagesExcelCableListBTN_Click(object sender, RoutedEventArgs e)
        {
            var all = new List<GalririoCable>();
            foreach (Microsoft.Office.Interop.Visio.Page p in _app.ActiveDocument.Pages)
            {
                var tempVM = new GalririoCablesViewModel(p);
                all.AddRange(tempVM.GalririoCables);
            }
            // Cables are deduplicated by CableNumber, keeping the first page's record: cable 012
            // on pages 1 and 3 is exported once, with page 1's data.
            all = all.GroupBy(c => c.CableNumber)
                .Select(g => g.First()).ToList();
            var fieldNames = new List<string>();
            fieldNames.Add("CableNumber");
            fieldNames.Add("SysnameOut");
            fieldNames.Add("ConnectorOut");
            fieldNames.Add("DescriptionOut");
            fieldNames.Add("ModelOut");
            fieldNames.Add("LocationOut");
            fieldNames.Add("SysnameIn");
            fieldNames.Add("ConnectorIn");
            fieldNames.Add("DescriptionIn");
            fieldNames.Add("ModelIn");
            fieldNames.Add("LocationIn");
            fieldNames.Add("Cable Type");
            fieldNames.Add("Cable Length");
            Excel.Excel.ExportCableListSpreadSheet(all, fieldNames, "Cable List");
        }

        /// <summary>
        /// Saved immediately; DeleteCables and the rename paths read the stored setting when they
        /// run.
        /// </summary>
        private void MultipageProjectCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool result = MultipageProjectCheckBox.IsChecked.Value;
            Properties.Settings.Default.MultipageProject = result;
            Properties.Settings.Default.Save();
        }
    }
}
