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
        private void UpdateRightSide(string command)
        {
            Canvas c = (Canvas)this.Parent;
            int i = ((Canvas)this.Parent).Children.IndexOf(this);// index of child in parent
            Device dv = DV;

            string test = null;

            if (command == "Add")//add
            {
                test = "AudioA:1_SPACE(SPACE\\";

                rs.Insert(i, test);
            }
            else if (command == "Remove")//remove
            {
                rs.RemoveAt(i);
            }
            else if (command == "Up")//up
            {
                test = rs.ElementAt(i);
                rs.RemoveAt(i);
                rs.Insert(i - 1, test);
            }
            else if (command == "Down")//Down
            {
                test = rs.ElementAt(i);
                rs.RemoveAt(i);
                rs.Insert(i + 1, test);
            }

            string sss = null;// variable to refresh right tab
            for (int j = 0; j < rs.Count(); j++)
            {
                sss += rs.ElementAt(j);
            }

            if (sss != null)
            {
                sss = sss.Substring(0, sss.Length - 1);
            }
            else
            {
                sss = "No";
            }
            dv.OUTs = sss;

            Grid a1 = (Grid)c.Parent;
            ScrollViewer lc = (ScrollViewer)a1.Parent;
            StackPanel sp4 = (StackPanel)lc.Parent;
            AddSpaceWpf asw = (AddSpaceWpf)sp4.Parent;

            asw.RefreshBlock(sss, rs, "OUT");
        }

        private void AddsRghtBtnRtoL_Click(object sender, RoutedEventArgs e)
        {
            Canvas c = (Canvas)this.Parent;
            int i = ((Canvas)this.Parent).Children.IndexOf(this);// index of child in parent
            Device dv = DV;

            string test = rs.ElementAt(i);

            UpdateRightSide("Remove");

            ls.Add(test);

            string sss = null;// variable to refresh right tab
            for (int j = 0; j < ls.Count(); j++)
            {
                sss += ls.ElementAt(j);
            }

            if (sss != null)
            {
                sss = sss.Substring(0, sss.Length - 1);
            }
            else
            {
                sss = "No";
            }

            Grid a1 = (Grid)c.Parent;
            ScrollViewer lc = (ScrollViewer)a1.Parent;
            StackPanel sp4 = (StackPanel)lc.Parent;
            AddSpaceWpf asw = (AddSpaceWpf)sp4.Parent;

            asw.RefreshBlock(sss, ls, "IN");
        }
    }
}
