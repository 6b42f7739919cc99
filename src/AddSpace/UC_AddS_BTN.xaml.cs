/*
 * Represents one entry of an ordered input list as a row control. Its buttons can insert a space
 * marker, remove the entry, move it up or down, or move it to the output list. The control's index
 * among its parent Canvas children serves as its index in the list. Each edit joins the changed
 * list into one string. For inputs that string is written to DV.INs. The AddSpaceWpf found by
 * walking up the visual parents is then asked to redraw the affected side through RefreshBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AddSpace {
    /// <summary>
    /// Логика взаимодействия для UC_AddS_BTN.xaml
    /// </summary>
    public partial class UC_AddS_BTN : UserControl {
        /// <summary>
        /// The constructor replaces the device and both lists with its arguments, so the lists are
        /// shared with the caller and every edit here changes the caller's lists directly.
        /// </summary>
        private readonly CYROTRO.Additional.Device DV = new CYROTRO.Additional.Device();
        private readonly List<string> _ls = new List<string>();
        private readonly List<string> rs = new List<string>();
        /// <summary>
        /// i is this control's position. When i equals _ls.Count, the control sits after the last
        /// entry, so moving right, up and down are disabled; index 0 cannot move up and the last
        /// entry cannot move down.
        /// </summary>
        public UC_AddS_BTN(CYROTRO.Additional.Device dv, List<string> LS, int i, List<string> RS) {
            _ls = LS;
            DV = dv;
            rs = RS;
            InitializeComponent();
            try {
                if (i == _ls.Count) {
                    AddsBtnLtoR.IsEnabled = false;
                }
                if (i == 0 || i == _ls.Count) {
                    AddsBtnLeftUp.IsEnabled = false;
                }
                if (i == _ls.Count || i == _ls.Count - 1) {
                    AddsBtnLeftDown.IsEnabled = false;
                }
                // A space marker can only be removed, never moved or sent right. When i equals
                // _ls.Count, ElementAt throws and the empty catch keeps the button states already
                // set.
                if (_ls.ElementAt(i) == "AudioA:1_SPACE(SPACE\\") {
                    AddS_BTNMinus.IsEnabled = true;
                    AddsBtnLeftUp.IsEnabled = false;
                    AddsBtnLeftDown.IsEnabled = false;
                    AddsBtnLtoR.IsEnabled = false;
                }
            } catch { }
        }

        private void AddS_BTN_Click(object sender, RoutedEventArgs e) {
            UpdateLeftSide("Add");
        }

        private void AddS_BTNMinus_Click(object sender, RoutedEventArgs e) {
            UpdateLeftSide("Remove");
        }

        private void AddsBtnLeftUp_Click(object sender, RoutedEventArgs e) {
            UpdateLeftSide("Up");
        }

        private void AddsBtnLeftDown_Click(object sender, RoutedEventArgs e) {
            UpdateLeftSide("Down");
        }

        /// <summary>
        /// The Canvas child index is used directly as the list index, so children and entries must
        /// stay in the same order. For example, "Up" at index 2 removes entry 2 and reinserts it at
        /// index 1.
        /// </summary>
        private void UpdateLeftSide(string command) {
            Canvas root = ((Canvas)Parent);
            int num = ((Canvas)Parent).Children.IndexOf(this);
            string text = null;
            if (command == "Add") {
                text = "AudioA:1_SPACE(SPACE\\";
                _ls.Insert(num, text);
            } else if (command == "Remove") {
                _ls.RemoveAt(num);
            } else if (command == "Up") {
                text = _ls.ElementAt(num);
                _ls.RemoveAt(num);
                _ls.Insert(num - 1, text);
            } else if (command == "Down") {
                text = _ls.ElementAt(num);
                _ls.RemoveAt(num);
                _ls.Insert(num + 1, text);
            }
            string connectors = null;
            for (int i = 0; i < _ls.Count; i++) {
                connectors += _ls.ElementAt(i);
            }
            // Entries are concatenated with no separator and the final character is dropped, such
            // as the trailing '\' of a space marker that comes last. An empty list leaves null,
            // which becomes "No".
            if (connectors != null) {
                connectors = connectors.Substring(0, connectors.Length - 1);
            } else {
                connectors = "No";
            }
            DV.INs = connectors;
            // Walks Canvas, Grid, ScrollViewer and StackPanel up to the AddSpaceWpf window; any
            // other nesting makes a cast throw.
            Grid grid = (Grid)root.Parent;
            ScrollViewer scroll = (ScrollViewer)grid.Parent;
            StackPanel inputs = (StackPanel)scroll.Parent;
            AddSpaceWpf addsWpf = (AddSpaceWpf)inputs.Parent;
            addsWpf.RefreshBlock(connectors, _ls, "IN");
        }

        /// <summary>
        /// Removing through UpdateLeftSide first refreshes the input side and DV.INs. The entry is
        /// then appended to the end of rs, and the output side is redrawn using the same join rule.
        /// </summary>
        private void AddsBtnLtoR_Click(object sender, RoutedEventArgs e) {
            Canvas panel = (Canvas)Parent;
            int index = ((Canvas)Parent).Children.IndexOf(this);
            string itemToRS = _ls.ElementAt(index);
            UpdateLeftSide("Remove");
            rs.Add(itemToRS);
            string text = null;
            for (int i = 0; i < rs.Count; i++) {
                text += rs.ElementAt(i);
            }
            if (text != null) {
                text = text.Substring(0, text.Length - 1);
            } else {
                text = "No";
            }

            Grid grid = (Grid)panel.Parent;
            ScrollViewer scroll = (ScrollViewer)grid.Parent;
            StackPanel outs = (StackPanel)scroll.Parent;
            AddSpaceWpf addsWpf = (AddSpaceWpf)outs.Parent;
            addsWpf.RefreshBlock(text, rs, "OUT");
        }
    }
}
