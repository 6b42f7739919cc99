/*
 * Replaces the currently selected placeholder shape on the active Visio page with a scaled rack
 * drawing. The drawing has an outline, a name label, numbered unit marks and a view title. Its
 * height comes from the rack's unit count at 4.4 mm per unit. Its width comes from the rack's
 * depth or width, depending on the view. The new shapes are collected in a list, grouped through
 * the window selection, and tagged as a rack.
 */
using Microsoft.Office.Interop.Visio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CYROTRO.Additional;
using static CYROTRO.Additional.AvicadItemsViewModel;


namespace CYROTRO.Drawing
{
	/// <summary>
	/// All drawing happens in the constructor.
	/// </summary>
	class DrawRack
	{

		double _dSize = 1.5;
		double _cSize = 1.0;
		const string VisioAppID = "visio.application";
        const double _inchToMm = 25.4;
        const double _footToMm = 304.79999999999995;
        const double _blockWidth = 32;
        const double _connectorLength = 6;
	    /// <summary>
	    /// Millimetres drawn per rack unit.
	    /// </summary>
	    const double _rackUnit = 4.4;
        /// <summary>
        /// Length in mm of the tick marking each unit boundary on the left edge.
        /// </summary>
        const double _unitSign = 2;

        

        double MmToInches(double value)
        {
            return (value / _inchToMm);
        }


        /// <summary>
        /// A view of "Side" sizes the rack by depth; any other value uses width.
        /// </summary>
        public DrawRack(Rack rack, string view)
		{
			Application vApp = m_getVisio();
			Document vDoc = vApp.ActiveDocument;
			vApp.ActiveWindow.Activate();
			Selection vSel = vApp.ActiveWindow.Selection;

			double x;
			double y;
			double width;
			double height;

			
			

			
			
			// The selection's lower-left corner becomes the rack's origin before the placeholder
			// is removed.
			vSel.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out x, out y, out width, out height);


			// PrimaryItem must exist, so a selection is required before this constructor runs.
			Shape pShape = vSel.PrimaryItem;
			pShape.Delete();

            // For example, 42 units × 4.4 mm = 184.8 mm, about 7.28 in.
            double _rackHeight = MmToInches(Convert.ToInt32(rack.Height) * _rackUnit);

            double _rackWidth = 0;

			if (view == "Side")
			{
                // Depth is scaled by 0.1 before conversion, so 800 becomes 80 mm, about 3.15 in.
                _rackWidth = MmToInches(Convert.ToInt32(rack.Depth) * 0.1);
            }
            else
			{
                _rackWidth= MmToInches(Convert.ToInt32(rack.Width) * 0.1);
            }
			List<Shape> shapes = new List<Shape>();


			Shape square = vApp.ActivePage.DrawRectangle(x, y, x + _rackWidth, y + _rackHeight);
			shapes.Add(square);
			square.get_CellsSRC((short)VisSectionIndices.visSectionObject,
							   (short)VisRowIndices.visRowFill,
							   (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
			square.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)"; //White
			// Name band from 1 mm to 4 mm above the rack's top edge, drawn with no line or fill so
			// only the text shows.
			Shape paneName = vApp.ActivePage.DrawRectangle(x, y + _rackHeight + MmToInches(1), x + _rackWidth, y + _rackHeight + MmToInches(4));
			paneName.get_CellsSRC((short)VisSectionIndices.visSectionObject,
							   (short)VisRowIndices.visRowFill,
							   (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
			paneName.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
			paneName.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
			paneName.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
			paneName.Cells["Char.Size"].FormulaU = "12 pt";
			paneName.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
			paneName.FillStyle = "None";
			paneName.Text = rack.Rackname;
			paneName.SendToBack();
			shapes.Add(paneName);
			square.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
			square.FillStyle = "None";


			// Unit i + 1 has its tick at its lower boundary, y + i × 4.4 mm, so unit 01 is at the
			// bottom.
			for (int i = 0; i < Convert.ToInt32(rack.Height); i++)
			{
				Shape line = vApp.ActivePage.DrawLine(x - MmToInches(_unitSign), y + (i * MmToInches(_rackUnit)), x, y + (i) * MmToInches(_rackUnit));
				line.Cells["Linecolor"].FormulaU = "RGB(0,0,0)";
				line.Cells["LineWeight"].Formula = "0.25 pt";
				shapes.Add(line);

				double interfaceX = x - MmToInches(_unitSign);
				// Label centre is 2 mm above the tick; the label is 10 mm wide to the left of the
				// tick and ±_cSize (1 mm) high.
				double interfaceY = y + (MmToInches(2) + (i * MmToInches(_rackUnit)));
				//Drawing squares

				Shape deviceInterface = vApp.ActivePage.DrawRectangle(interfaceX, interfaceY - MmToInches(_cSize), interfaceX - MmToInches(10), interfaceY + MmToInches(_cSize));
				deviceInterface.Text = (i + 1).ToString("D2");


				deviceInterface.get_CellsSRC((short)VisSectionIndices.visSectionObject,
											(short)VisRowIndices.visRowFill,
											(short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
				deviceInterface.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
				deviceInterface.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
				deviceInterface.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
				deviceInterface.Cells["Char.Size"].FormulaU = "8 pt";
				deviceInterface.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
				deviceInterface.get_CellsSRC((short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterStyle).FormulaU = "2";

				shapes.Add(deviceInterface);

				shapes.Add(deviceInterface);


			}

		
        // View title centred under the rack, 30 mm wide and 1 to 4 mm below its bottom edge.
        var xTitle = (x + x + _rackWidth) / 2;
		var yTitle = y;
		Shape textBox = vApp.ActivePage.DrawRectangle(xTitle - MmToInches(15), yTitle -  MmToInches(4), xTitle + MmToInches(15), yTitle - MmToInches(1));
		textBox.Text =  view;
		textBox.get_CellsSRC((short)VisSectionIndices.visSectionObject,
					  (short)VisRowIndices.visRowFill,
					  (short)VisCellIndices.visFillForegnd).FormulaU = "RGB(0,0,0)";
		textBox.get_CellsU("Fillforegnd").FormulaU = "RGB(255, 255, 255)";
		textBox.get_CellsU("Geometry1.NoFill").FormulaU = "TRUE";
		textBox.get_CellsU("Geometry1.NoLine").FormulaU = "TRUE";
		textBox.Cells["Char.Size"].FormulaU = "10 pt";
		textBox.Cells["Linecolor"].FormulaU = "RGB(255,255,255)";
		shapes.Add(textBox);

			// Clearing the selection first means only the shapes collected here end up in the
			// group.
			Selection shpGroup = vApp.ActiveWindow.Selection;
			shpGroup.DeselectAll();

			foreach (Shape shp in shapes)
			{
				shpGroup.Select(shp, (short)VisSelectArgs.visSelect);
			}
			Shape group = shpGroup.Group();


			// The rack data is attached to the group, not to the individual shapes.
			GalririoItemsMethods.SetDeviceInfo(group, rack, "Rack");
        }

		/// <summary>
		/// GetActiveObject throws a COMException when no Visio instance is running.
		/// </summary>
		Microsoft.Office.Interop.Visio.Application m_getVisio()
		{
			Microsoft.Office.Interop.Visio.Application functionReturnValue;
			object COMVisApp = Marshal.GetActiveObject(VisioAppID);
			functionReturnValue = (Microsoft.Office.Interop.Visio.Application)COMVisApp;
			return functionReturnValue;
		}

	}
}
