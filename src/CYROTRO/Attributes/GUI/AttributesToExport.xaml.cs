/*
 * Offers the parameters of GalririoParameters.sqlite3 in the given folder as check boxes. Dragging
 * the DragMe text block into the running Visio drops a Rectangle master from BASIC_M.VSS. The
 * press point is recorded on mouse-down, and the drag starts only once the mouse moves past the
 * system's minimum drag distance with the left button held. After a completed drop with a shape
 * selected, it draws a table of the checked parameters against the sysnames and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CYROTRO.Tables;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Attributes.GUI
{
    /// <summary>
    /// Interaction logic for AttributesToExport.xaml
    /// </summary>
    public partial class AttributesToExport : System.Windows.Window
    {
        /// <summary>
        /// This ProgID is passed to Marshal.GetActiveObject, which attaches to an already running
        /// Visio and throws a COMException when none is running.
        /// </summary>
        private const string VisioAppID = "visio.application";
        private string _folder;
        private List<string> _sysnames;
        private Point _startPoint;

        public AttributesToExport(string folder, List<string> sysnames)
        {
            InitializeComponent();
            _folder = folder;
            _sysnames = sysnames;
            // Without the database the panel stays empty, and the drag handler returns before
            // starting a drag.
            if (System.IO.File.Exists(folder + "\\GalririoParameters.sqlite3"))
            {
                // Reads the "parameter" column of every row of the Parameters table.
                List<string> parameters = SQLite.SQLiteMethods.ReturnList("Data Source=" + folder + "\\GalririoParameters.sqlite3", @"SELECT * FROM Parameters", "parameter");
                foreach (string parameter in parameters)
                {
                    CheckBox cb = new CheckBox();
                    cb.Content = parameter;
                    cb.Margin = new Thickness(2);
                    ParametersPanel.Children.Add(cb);
                }
            }
        }

        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            return (Microsoft.Office.Interop.Visio.Application)Marshal.GetActiveObject(VisioAppID);
        }

        private void DragMeTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void DragMeTextBlock_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Both points are taken relative to the same root, so the difference is the movement
            // since the button was pressed.
            Vector diff = _startPoint - e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                if (!System.IO.File.Exists(_folder + "\\GalririoParameters.sqlite3")) return;
                var visioApp = m_getVisio();
                // The stencil is opened read-only and docked only to obtain its "Rectangle" master
                // for the drag.
                var curDoc = visioApp.Documents.OpenEx("BASIC_M.VSS",
                      (short)(VisOpenSaveArgs.visOpenRO | VisOpenSaveArgs.visOpenDocked));
                var curMaster = curDoc.Masters["Rectangle"];
                // Wrapping the Visio master in the DataObject lets Visio take the drop as a new
                // instance of that master.
                var dataObj = new DataObject(curMaster);
                // DoDragDrop blocks until the drag ends. None means it was cancelled or dropped
                // where it was not accepted, and the window then stays open.
                if (DragDrop.DoDragDrop(DragMeTextBlock, dataObj, DragDropEffects.Copy) == DragDropEffects.None) return;
                // Stops when Visio has no selected shape after the drop.
                if (visioApp.ActiveWindow.Selection.PrimaryItem == null) return;

                List<string> attributes = new List<string>();
                foreach (CheckBox cb in ParametersPanel.Children)
                {
                    if (cb.IsChecked == true)
                    {
                        attributes.Add((string)cb.Content);
                    }
                }
                // The copy keeps the caller's list unchanged when the empty first entry is
                // inserted.
                List<string> devices = new List<string>(_sysnames);
                devices.Insert(0, "");
                Table.DrawTable(attributes, devices, _folder, visioApp);
                Close();
            }
        }
    }
}
