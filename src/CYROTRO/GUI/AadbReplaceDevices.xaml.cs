/*
 * A window for swapping the model of device groups on the active Visio page. Its grid edits copies
 * of the passed items. On OK, each row's manufacturer library file is checked first. Every
 * matching device group is then measured by AadbReplaceDevicesMethods.GetOldBlock, and
 * DrawDeviceReplace draws the new model in its place. The new group is read from the Visio
 * selection and given the old item's fields before the old group is deleted.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using CYROTRO.Additional;
using CYROTRO.Drawing;
using CYROTRO.SQLite;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.GUI
{
    /// <summary>
    /// Interaction logic for AadbReplaceDevices.xaml
    /// </summary>
    public partial class AadbReplaceDevices : System.Windows.Window
    {
        private const string VisioAppID = "visio.application";
        /// <summary>
        /// Holds copies, so grid edits change only these items and not the list the caller passed.
        /// </summary>
        private List<GalririoItem> _items = new List<GalririoItem>();

        public AadbReplaceDevices(List<GalririoItem> devices)
        {
            InitializeComponent();
            foreach (GalririoItem device in devices)
            {
                // Only Sysname, Manufacturer and Model are copied; the other fields are read later
                // from the groups on the page.
                _items.Add(new GalririoItem { Sysname = device.Sysname, Manufacturer = device.Manufacturer, Model = device.Model });
            }
            DevicesDataGrid.ItemsSource = _items;
        }

        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            // Throws a COMException when no Visio instance is running.
            return (Microsoft.Office.Interop.Visio.Application)Marshal.GetActiveObject(VisioAppID);
        }

        private void CancelBTN_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Redraws every device group of each row's sysname as the row's model, keeping the old
        /// body's top left corner, the dynamic connectors glued to its stubs and the old item's
        /// Location, IP and Note. The old group is deleted once the new one is drawn; when the
        /// sysname dialog is cancelled it stays. The copies drawn in a rack are left alone.
        /// </summary>
        private void OkBTN_Click(object sender, RoutedEventArgs e)
        {
            // Commits a cell that is still being edited, so a model typed but not yet confirmed is
            // used below.
            DevicesDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            var visioApp = m_getVisio();
            var page = visioApp.ActivePage;
            foreach (GalririoItem item in _items)
            {
                // A row whose manufacturer has no library file is reported and skipped; the
                // remaining rows still run.
                if (!System.IO.File.Exists("C:\\Users\\Public\\SharedLibrary\\" + item.Manufacturer + ".xml"))
                {
                    MessageBox.Show("There is no database of " + item.Manufacturer);
                    continue;
                }
                // The page is scanned once per row, and every device group with the row's sysname
                // is replaced.
                foreach (Shape group in AvicadItemsViewModel.GalririoItemsMethods.GetDevices(page))
                {
                    GalririoItem info = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(group);
                    // Frames, other kinds of shape and groups with other sysnames are passed over.
                    if (info.Type != "Device" || info.Rack == "Rack" || info.Sysname != item.Sysname) continue;
                    Device dv;
                    try
                    {
                        dv = SQLiteMethods.GetDeviceInfo(item.Manufacturer, "Full_Table", item.Manufacturer, item.Model);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(item.Manufacturer + " " + item.Model + " is not in the database");
                        // Uses break, not continue: a model missing from the library stops the
                        // remaining groups of this row, which would fail the same way, and moves
                        // on to the next row.
                        break;
                    }
                    // The old sysname is kept for the drawing, so the new group carries the same
                    // name.
                    dv.Sysname = item.Sysname;
                    // Returns null when no child is BlockWidth mm wide; such a group cannot be
                    // placed and stays on the page.
                    List<GluedConnector> glued = AadbReplaceDevicesMethods.GetOldBlock(group, page, out double minX, out double minY, out double bh);
                    if (glued == null)
                    {
                        MessageBox.Show("The block of " + item.Sysname + " is not " + Properties.Settings.Default.BlockWidth + " mm wide");
                        continue;
                    }
                    // Deselects first, so the selection read after drawing holds only what
                    // DrawDeviceReplace left selected.
                    visioApp.ActiveWindow.DeselectAll();
                    try
                    {
                        // group.Data2 is handed on as it is. minX, minY and bh place the new body
                        // where the old one sat, and glued lists the connectors to reattach.
                        new DrawDeviceReplace(dv, new List<string>(), false, new List<string>(), new List<string>(), group.Data2, minX, minY, bh, glued);
                    }
                    catch (NullReferenceException)
                    {
                        // Cancelling the sysname dialog deletes the selected placeholder, and nothing is selected.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        continue;
                    }
                    Shape newGroup = visioApp.ActiveWindow.Selection.PrimaryItem;
                    GalririoItem drawn = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(newGroup);
                    drawn.Location = info.Location;
                    drawn.IP = info.IP;
                    drawn.Note = info.Note;
                    // Writes the merged info back, with the drawn type and rack unchanged.
                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(newGroup, drawn, drawn.Type, drawn.Rack);
                    // Deleted last, so any failure above leaves the old group on the page.
                    group.Delete();
                }
            }
            Close();
        }
    }

    public static class AadbReplaceDevicesMethods
    {
        /// <summary>
        /// The page position of a device group's body (the child BlockWidth mm wide): left, bottom
        /// and height in inches, and the page's dynamic connectors with an end on one of its stubs
        /// as DrawDeviceReplace reads them. Null when the group has no such body.
        /// </summary>
        public static List<GluedConnector> GetOldBlock(Shape group, Microsoft.Office.Interop.Visio.Page page, out double minX, out double minY, out double bh)
        {
            // The outputs start at zero, so they are assigned even when the method returns null.
            minX = minY = bh = 0;
            // Child boxes are read relative to the group, so the group's left and bottom are added
            // below to reach page coordinates.
            group.BoundingBox(1, out double groupLeft, out double groupBottom, out _, out double groupTop);
            // BlockWidth is in mm; dividing by 25.4 gives inches. For example, 50 mm becomes about
            // 1.9685 in.
            double blockWidth = Properties.Settings.Default.BlockWidth / 25.4;
            bool found = false;
            List<Shape> stubs = new List<Shape>();
            foreach (Shape shape in group.Shapes)
            {
                shape.BoundingBox(1, out double left, out double bottom, out double right, out double top);
                // Widths are compared after rounding to 5 decimals. Among children of the block
                // width, the tallest one wins, because each must exceed the bh found so far.
                if (Math.Round(right - left, 5) == Math.Round(blockWidth, 5) && top - bottom > bh)
                {
                    minX = groupLeft + left;
                    minY = groupBottom + bottom;
                    bh = top - bottom;
                    found = true;
                }
                // A child with zero height and positive width is treated as a horizontal stub.
                if (Math.Round(top - bottom, 5) == 0 && right > left)
                {
                    stubs.Add(shape);
                }
            }
            if (!found) return null;

            List<GluedConnector> glued = new List<GluedConnector>();
            foreach (Shape connector in page.Shapes)
            {
                // Only page shapes whose universal name contains "Dynamic connector" are checked;
                // numbered names such as "Dynamic connector.12" match too.
                if (!connector.NameU.Contains("Dynamic connector")) continue;
                double beginX = connector.get_CellsU("BeginX").ResultIU;
                double beginY = connector.get_CellsU("BeginY").ResultIU;
                double endX = connector.get_CellsU("EndX").ResultIU;
                double endY = connector.get_CellsU("EndY").ResultIU;
                foreach (Shape stub in stubs)
                {
                    stub.BoundingBox(1, out double left, out double bottom, out double right, out _);
                    double y = groupBottom + bottom;
                    // A connector counts as glued when either of its ends lies, to 5 decimals, on
                    // either end of a stub, taken at the stub's bottom y on the page.
                    if (IsAt(beginX, beginY, groupLeft + left, y) || IsAt(beginX, beginY, groupLeft + right, y)
                        || IsAt(endX, endY, groupLeft + left, y) || IsAt(endX, endY, groupLeft + right, y))
                    {
                        // Positions are stored from the group's top: X1 is the stub's left within
                        // the group, Y1 and Y2 are distances down from the group top, and XForm
                        // keeps the group's page left. A connector touching two stubs is added
                        // once for each stub.
                        glued.Add(new GluedConnector
                        {
                            X1 = left,
                            Y1 = groupTop - (groupBottom + stub.get_CellsU("BeginY").ResultIU),
                            Y2 = groupTop - (groupBottom + stub.get_CellsU("EndY").ResultIU),
                            XForm = groupLeft,
                            ID = connector.NameU
                        });
                    }
                }
            }
            return glued;
        }

        private static bool IsAt(double x, double y, double pointX, double pointY)
        {
            // Two points match when both coordinates agree after rounding to 5 decimals; for
            // example, 1.000004 and 1.0 count as the same point.
            return Math.Round(x, 5) == Math.Round(pointX, 5) && Math.Round(y, 5) == Math.Round(pointY, 5);
        }
    }
}
