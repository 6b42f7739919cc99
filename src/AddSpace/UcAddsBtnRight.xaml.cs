/*
 * Provides one row of the right (OUT) connector column, with buttons to insert a spacer entry,
 * remove an entry, move it up or down, or move it to the left column. The row takes its index from
 * its position among the parent canvas's children and edits the shared list in place. It then
 * joins the list back into one string and hands it to the enclosing AddSpaceWpf.RefreshBlock,
 * which rebuilds the rows.
 */
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CYROTRO.Additional;
using CYROTRO.SQLite;

using CYROTRO.Properties;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using CYROTRO.Drawing;
namespace AddSpace
{
    public partial class UcAddsBtnRight : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// rs and ls are list instances owned by the window, not copies, so edits here change the
        /// window's lists.
        /// </summary>
        private Device DV = new Device();
        List<string> rs = new List<string>();
        List<string> ls = new List<string>();
        public UcAddsBtnRight(Device dv, List<string> RS, int i, List<string> LS)
        {
            rs = RS;
            DV = dv;
            ls = LS;
            InitializeComponent();
            try
            {
                // Index == Count is the trailing row with no entry, so it can't be moved across,
                // up or down. Row 0 can't move up and the last entry can't move down, so Insert
                // never receives -1 or an index past the end.
                if (i == rs.Count)
                {
                    AddsRghtBtnRtoL.IsEnabled = false;
                }

                if (i == 0 || i == rs.Count)
                {
                    AddsBtnRightUp.IsEnabled = false;
                }

                if (i == rs.Count || i == rs.Count - 1)
                {
                    AddsBtnRightDown.IsEnabled = false;
                }

                // The spacer entry can only be removed. For the trailing row ElementAt throws
                // ArgumentOutOfRangeException, which the empty catch absorbs after the earlier
                // flags are set.
                if (RS.ElementAt(i) == "AudioA:1_SPACE(SPACE\\")
                {
                    AddSRightBTNMinus.IsEnabled = true;
                    AddsBtnRightUp.IsEnabled = false;
                    AddsBtnRightDown.IsEnabled = false;
                    AddsRghtBtnRtoL.IsEnabled = false;
                }
            }
            catch
            {

            }
        }

        private void AddSRightBTNPlus_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Add");
        }
        private void AddSRightBTNMinus_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Remove");
        }
        private void AddsBtnRightUp_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Up");
        }
        private void AddsBtnRightDown_Click(object sender, RoutedEventArgs e)
        {
            UpdateRightSide("Down");
        }
        /// <summary>
        /// The row index equals the list index because the window adds rows to the canvas in list
        /// order.
        /// </summary>
        private void UpdateRightSide(string command)
        {
            Canvas panel = (Canvas)this.Parent;
            int i = ((Canvas)this.Parent).Children.IndexOf(this);// index of child in parent

            string connector = null;

            if (command == "Add")//add
            {
                connector = "AudioA:1_SPACE(SPACE\\";

                rs.Insert(i, connector);
            }
            else if (command == "Remove")//remove
            {
                rs.RemoveAt(i);
            }
            else if (command == "Up")//up
            {
                connector = rs.ElementAt(i);
                rs.RemoveAt(i);
                rs.Insert(i - 1, connector);
            }
            else if (command == "Down")//Down
            {
                connector = rs.ElementAt(i);
                rs.RemoveAt(i);
                rs.Insert(i + 1, connector);
            }

            string connectors = null;// variable to refresh right tab
            // Entries are concatenated and the last character is dropped, so each entry's trailing
            // backslash acts as a separator except on the last entry. Two spacers give
            // AudioA:1_SPACE(SPACE\AudioA:1_SPACE(SPACE. An empty list is written as "No".
            for (int j = 0; j < rs.Count(); j++)
            {
                connectors += rs.ElementAt(j);
            }

            if (connectors != null)
            {
                connectors = connectors.Substring(0, connectors.Length - 1);
            }
            else
            {
                connectors = "No";
            }
            DV.OUTs = connectors;

            // Walks up Canvas → Grid → ScrollViewer → StackPanel → window; if that XAML nesting
            // changes, one of these casts throws.
            Grid grid = (Grid)panel.Parent;
            ScrollViewer scroll = (ScrollViewer)grid.Parent;
            StackPanel stack = (StackPanel)scroll.Parent;
            AddSpaceWpf addsWpf = (AddSpaceWpf)stack.Parent;

            addsWpf.RefreshBlock(connectors, rs, "OUT");
        }

        private void AddsRghtBtnRtoL_Click(object sender, RoutedEventArgs e)
        {
            // The parent and index are captured before UpdateRightSide runs, because that call
            // clears the right canvas and this row then loses its parent.
            Canvas panel = (Canvas)this.Parent;
            int i = ((Canvas)this.Parent).Children.IndexOf(this);// index of child in parent

            string connector = rs.ElementAt(i);

            UpdateRightSide("Remove");

            // The entry is appended at the end of the left list. The left string is then rebuilt
            // the same way, and the left rows are redrawn through RefreshBlock with side "IN".
            ls.Add(connector);

            string connectors = null;// variable to refresh right tab
            for (int j = 0; j < ls.Count(); j++)
            {
                connectors += ls.ElementAt(j);
            }

            if (connectors != null)
            {
                connectors = connectors.Substring(0, connectors.Length - 1);
            }
            else
            {
                connectors = "No";
            }

            Grid grid = (Grid)panel.Parent;
            ScrollViewer scroll = (ScrollViewer)grid.Parent;
            StackPanel stack = (StackPanel)scroll.Parent;
            AddSpaceWpf addsWpf = (AddSpaceWpf)stack.Parent;

            addsWpf.RefreshBlock(connectors, ls, "IN");
        }
    }
}
