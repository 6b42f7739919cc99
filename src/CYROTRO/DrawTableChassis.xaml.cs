/*
 * Lets the user pick a chassis shape from the active Visio page, choose a row and slot in it, and
 * drag from the list to draw a table of the cards located in that chassis. The constructor
 * attaches to the running Visio, stores one chassis per distinct Sysname in the chassis field and
 * shows the names sorted. Selecting a name parses that chassis's Description into row and slot
 * choices. A drag from the list carries a Rectangle master from the BASIC_M stencil, and a
 * completed drop passes the chassis's cards to Table.DrawTable, ordered by a number taken from
 * their Location.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Office.Interop.Visio;
using CYROTRO.Additional;
using CYROTRO.Tables;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System;
using System.Windows.Shapes;
using System.Linq;
using System.Management.Instrumentation;

namespace CYROTRO

{
    /// <summary>
    /// Interaction logic for DrawTableChassis.xaml
    /// </summary>
    public partial class DrawTableChassis : System.Windows.Window
    {
        /// <summary>
        /// ProgID given to Marshal.GetActiveObject, which attaches to an already running Visio and
        /// throws if none is registered.
        /// </summary>
        private const string VisioAppID = "visio.application";
        private List<string> fff = new List<string>();
        /// <summary>
        /// Filled by GetFramesList and searched by Sysname in the handlers, because the list box
        /// shows only names.
        /// </summary>
        private List<GalririoItem> chassis = new List<GalririoItem>();
        /// <summary>
        /// Pointer position at left-button press, measured against the window root, compared in
        /// PreviewMouseMove against the drag threshold.
        /// </summary>
        private Point _startPoint;
        public DrawTableChassis()
        {
            InitializeComponent();
            ListOfFrames_Listbox.ItemsSource = GetFramesList();
        }
        private Microsoft.Office.Interop.Visio.Application m_getVisio()
        {
            return (Microsoft.Office.Interop.Visio.Application)Marshal.GetActiveObject(VisioAppID);
        }
        private List<string> GetFramesList()
        {
            var visioApp = m_getVisio();
            var Doc = visioApp.ActiveDocument;
            List<string> modelsName = new List<string>();
            chassis.Clear();
            // Only shapes whose Type is "Chassis" are kept, and the first one seen for each
            // Sysname wins. Two shapes named "A" give one entry, so modelsName and chassis stay
            // one-to-one.
            List<Microsoft.Office.Interop.Visio.Shape> frames = AvicadItemsViewModel.GalririoItemsMethods.GetFrames(visioApp.ActivePage);
            foreach (var frame in frames)
            {

                GalririoItem frameInfo = AvicadItemsViewModel.GalririoItemsMethods.GetFrameInfo(frame);
                if (frameInfo.Type.Equals("Chassis") && !modelsName.Contains(frameInfo.Sysname)) { modelsName.Add(frameInfo.Sysname); chassis.Add(frameInfo); }
            }
            // The returned names are sorted, but chassis keeps discovery order, so lookups go by
            // name, never by index.
            return modelsName.OrderBy(x => x).ToList();
        }

        public string getSelectedFrame() { return ListOfFrames_Listbox.SelectedItem.ToString(); }
        public string getFrameModel() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return ""; }
        public int getSelectedFrameSlots() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return 0; }
        public int getSelectedFrameRows() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return 0; }
        public string getSelectedFrameSA() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return ""; }
        /// <summary>
        /// Convert.ToInt32 on the combo text throws a FormatException when the text is empty or not
        /// a number.
        /// </summary>
        public int getSelectedSlot() { return Convert.ToInt32(CB_Slot.Text); }
        public int getSelectedRow() { return Convert.ToInt32(CB_Row.Text); }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string selected_frame = ListOfFrames_Listbox.SelectedItem.ToString();
            // Yields null when no stored chassis has the selected name, and then the click does
            // nothing.
            GalririoItem selected_chassis = chassis.FirstOrDefault(x => x.Sysname == selected_frame);
            if (selected_chassis != null)
            {
                short CardRow = Convert.ToInt16(CB_Row.SelectedItem);
                short CardSlot = Convert.ToInt16(CB_Slot.SelectedItem);
                this.Hide();
                this.Show();
            }
        }
        private void ListOfFrames_Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared first, so a chassis with an unparsable Description ends up with empty row
            // and slot lists.
            CB_Row.Items.Clear();
            CB_Slot.Items.Clear();
            // The ?. is needed because SelectionChanged also fires when the selection is cleared;
            // a null name matches no chassis.
            string selected_frame = ListOfFrames_Listbox.SelectedItem?.ToString();
            var rows = 1;
            var slots = 1;
            var card = chassis.FirstOrDefault(x => x.Sysname == selected_frame);
            if (card != null)
            {
                // Description must be exactly rows, "x", slots, optionally followed by "|H" or
                // "|V". "2x8|H" gives rows 1–2 and slots 1–8. "2 x 8" fails the match and leaves
                // both lists empty. The direction group is not read.
                var regex = new Regex(@"^(?<rows>\d+)x(?<slots>\d+)(?:\|(?<direction>[HV]))?$");
                var match = regex.Match(card.Description);
                if (match.Success)
                {
                    rows = int.Parse(match.Groups["rows"].Value);
                    slots = int.Parse(match.Groups["slots"].Value);
                    for (int i = 1; i <= rows; i++)
                    {
                        CB_Row.Items.Add(Convert.ToString(i));
                    }
                    for (int i = 1; i <= slots; i++)
                    {
                        CB_Slot.Items.Add(Convert.ToString(i));
                    }
                    // Preselects "1" in both lists.
                    CB_Row.SelectedIndex = 0;
                    CB_Slot.SelectedIndex = 0;
                    if (Convert.ToInt16(CB_Row.Text) > 0 && Convert.ToInt16(CB_Slot.Text) > 0)
                    {
                    }
                }
            }
        }

        private void DragMeSelectedRack_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void DragMeSelectedRack_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Vector diff = _startPoint - e.GetPosition(null);
            // A drag starts only with the left button held and an item selected, after the pointer
            // moves past the system minimum drag distance on either axis. Plain clicks therefore
            // never start a drag.
            if (e.LeftButton == MouseButtonState.Pressed && ListOfFrames_Listbox.SelectedItem != null &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                var visioApp = m_getVisio();
                var Doc = visioApp.ActiveDocument;
                // Opens the stencil read-only and docked, and wraps its Rectangle master in a
                // DataObject so that Visio receives a shape on drop.
                var curDoc = visioApp.Documents.OpenEx("BASIC_M.VSS",
                      (short)(VisOpenSaveArgs.visOpenRO | VisOpenSaveArgs.visOpenDocked));
                var curMaster = curDoc.Masters["Rectangle"];
                var dataObj = new DataObject(curMaster);
                Ellipse shape = new Ellipse();
                // DoDragDrop blocks until the drop ends. None means the drop was cancelled or
                // refused, and no table is drawn.
                if (DragDrop.DoDragDrop(this.ListOfFrames_Listbox, dataObj, DragDropEffects.Copy) == DragDropEffects.None) return;
                string rack_name = ListOfFrames_Listbox.SelectedItem.ToString();
                ObservableCollection<GalririoItem> GalririoItems = AvicadItemsViewModel.GalririoItemsMethods.GetGalririoItems(visioApp.ActivePage);
                List<GalririoItem> SelectedGalririoItems_of_Rack = new List<GalririoItem>();
                List<string> cardsSysNames = new List<string>();
                // Keeps items that are neither Rack nor Chassis and whose comma-split Location has
                // exactly three parts, the first equal to the chassis name. Each Sysname is kept
                // once.
                foreach (var item in GalririoItems)
                {
                    if (cardsSysNames.Contains(item.Sysname) == false)
                        if (item.Type != "Rack" && item.Type != "Chassis")
                            if (item.Location.Split(',').ElementAt(0) == rack_name & item.Location.Split(',').Count() == 3)
                            {
                                SelectedGalririoItems_of_Rack.Add(item);
                                cardsSysNames.Add(item.Sysname);
                            }
                }
                // Sort key: split Location on ", ", take the second part, then the second
                // space-separated token as an integer. "CH1, S 5, P1" → "S 5" → 5, so that card
                // comes before one keyed 2.
                Table.DrawTable(rack_name, SelectedGalririoItems_of_Rack.OrderByDescending(x => Convert.ToInt32(x.Location.Split(new[] { ", " }, StringSplitOptions.None).ElementAt(1).Split(new[] { ' ' }).ElementAt(1))).ToList(), visioApp);
            }
        }
    }

}
