/*
 * Lists the distinct chassis shapes on the active Visio page by Sysname and fills row and slot
 * choices from the selected chassis's "rows x slots" Description. On Add it passes the chassis,
 * the Visio application and the chosen row and slot to DrawCardInChassis. The Add button is
 * disabled on every selection change and re-enabled only after a matching Description has filled
 * both lists and preselected their first entries. The chassis field is filled once at construction
 * and read by both handlers.
 */
using System;
using System.Linq;
using System.Windows;
using CYROTRO.Additional;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Management.Instrumentation;

namespace CYROTRO

{
    /// <summary>
    /// Interaction logic for FF.xaml
    /// </summary>
    public partial class FF : Window
    {
        /// <summary>
        /// ProgID for Marshal.GetActiveObject; a running Visio must already exist.
        /// </summary>
        private const string VisioAppID = "visio.application";
        private List<string> fff = new List<string>();
        /// <summary>
        /// One entry per distinct chassis Sysname, filled by GetFramesList and searched by name
        /// when the selection changes or Add is clicked.
        /// </summary>
        private List<GalririoItem> chassis = new List<GalririoItem>();
        public FF()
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
            List<Microsoft.Office.Interop.Visio.Shape> frames = AvicadItemsViewModel.GalririoItemsMethods.GetFrames(visioApp.ActivePage);
            foreach (var frame in frames)
            {

                GalririoItem frameInfo = AvicadItemsViewModel.GalririoItemsMethods.GetFrameInfo(frame);
                // Only "Chassis" shapes count. A repeated Sysname is skipped, so each displayed
                // name maps to exactly one stored chassis.
                if (frameInfo.Type.Equals("Chassis") && !modelsName.Contains(frameInfo.Sysname)) { modelsName.Add(frameInfo.Sysname); chassis.Add(frameInfo); }
            }
            return modelsName.OrderBy(x => x).ToList();
        }

        public string getSelectedFrame() { return ListOfFrames_Listbox.SelectedItem.ToString(); }
        public string getFrameModel() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return ""; }
        public int getSelectedFrameSlots() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return 0; }
        public int getSelectedFrameRows() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return 0; }
        public string getSelectedFrameSA() { var sel = ListOfFrames_Listbox.SelectedItem.ToString(); return ""; }
        public int getSelectedSlot() { return Convert.ToInt32(CB_Slot.Text); }
        public int getSelectedRow() { return Convert.ToInt32(CB_Row.Text); }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string selected_frame = ListOfFrames_Listbox.SelectedItem.ToString();
            GalririoItem selected_chassis = chassis.FirstOrDefault(x => x.Sysname == selected_frame);
            if (selected_chassis != null)
            {
                // The selected items are the strings added in the selection handler, so "3"
                // converts to 3.
                short CardRow = Convert.ToInt16(CB_Row.SelectedItem);
                short CardSlot = Convert.ToInt16(CB_Slot.SelectedItem);
                this.Hide();
                // The window stays hidden while DrawCardInChassis is constructed with a freshly
                // attached Visio application, then reappears.
                DrawCardInChassis spec = new DrawCardInChassis(selected_chassis, m_getVisio(), CardRow, CardSlot);
                this.Show();
            }
        }
        private void ListOfFrames_Listbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CB_Row.Items.Clear();
            CB_Slot.Items.Clear();
            // Disabled up front, so a chassis with a missing or unparsable Description leaves Add
            // unusable.
            Add.IsEnabled = false;
            string selected_frame = ListOfFrames_Listbox.SelectedItem?.ToString();
            var rows = 1;
            var slots = 1;
            var card = chassis.FirstOrDefault(x => x.Sysname == selected_frame);
            if (card != null)
            {
                // "3x12" or "3x12|V" matches and gives rows 1–3 and slots 1–12. Anything else
                // leaves both lists empty and Add disabled.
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
                    CB_Row.SelectedIndex = 0;
                    CB_Slot.SelectedIndex = 0;
                    // After preselecting index 0, both texts read "1". Add is enabled only when
                    // both values are positive.
                    if (Convert.ToInt16(CB_Row.Text) > 0 && Convert.ToInt16(CB_Slot.Text) > 0)
                    {
                        Add.IsEnabled = true;
                    }
                }
            }
        }
    }

}
