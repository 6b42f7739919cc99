/*
 * Draws a preview of a device block on a WPF canvas. It clears the canvas and parses the device's
 * INs and OUTs with BlockCalculations.GetConnectors, keeping only the layers in typeOfSignal (all
 * layers when that list is empty). It then draws the body rectangle, followed by one row per
 * connector entry on each side. Rows are placed by their index in the list, so a skipped SPACE
 * entry still takes up its 15 px and leaves a gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CYROTRO.Additional;

namespace AddSpace
{
    /// <summary>
    /// Preview of the device block on the Add Space window: the body and one 15 px row per
    /// connector, INs on the left and OUTs on the right, in line with the button strips.
    /// </summary>
    public static class CanvasClass
    {
        private const double Row = 15;
        private const double BodyLeft = 40;
        private const double BodyWidth = 120;
        private const double Stub = 15;

        public static void CanvasDrawAddSpace(Device dv, Canvas canvas, List<string> typeOfSignal)
        {
            canvas.Children.Clear();
            List<Connector> ins = BlockCalculations.GetConnectors(dv.INs, typeOfSignal);
            List<Connector> outs = BlockCalculations.GetConnectors(dv.OUTs, typeOfSignal);

            // The height counts list entries, not their Quantity values, and is never below one
            // row: 3 INs and 5 OUTs give 15 × 5 = 75 px, and no connectors at all still give 15
            // px.
            var body = new Rectangle { Width = BodyWidth, Height = Row * Math.Max(1, Math.Max(ins.Count, outs.Count)), Stroke = Brushes.Black };
            Add(canvas, body, BodyLeft, 0);
            // IN stubs run from x 25 to 40 and touch the body's left edge; their labels start 2 px
            // inside it, left-aligned.
            DrawSide(canvas, ins, BodyLeft - Stub, BodyLeft + 2, TextAlignment.Left);
            // OUT stubs run from x 160 to 175. Their labels start at the body's middle (x 100) and
            // are 58 px wide, right-aligned, so the text ends 2 px inside the right edge.
            DrawSide(canvas, outs, BodyLeft + BodyWidth, BodyLeft + BodyWidth / 2, TextAlignment.Right);
        }

        // A SPACE entry leaves its row empty.
        private static void DrawSide(Canvas canvas, List<Connector> connectors, double stubLeft, double textLeft, TextAlignment alignment)
        {
            for (int i = 0; i < connectors.Count; i++)
            {
                Connector connector = connectors.ElementAt(i);
                if (connector.ConnectorInfo == "SPACE")
                {
                    continue;
                }
                // The stub sits on the row's centre line: row 2 gives y = 2 × 15 + 7.5 = 37.5.
                var stub = new Line { X1 = stubLeft, X2 = stubLeft + Stub, Y1 = i * Row + Row / 2, Y2 = i * Row + Row / 2, Stroke = Brushes.Black };
                canvas.Children.Add(stub);
                var text = new TextBlock
                {
                    Text = connector.ConnectorInfo + " " + connector.Description,
                    Width = BodyWidth / 2 - 2,
                    FontSize = 9,
                    TextAlignment = alignment
                };
                Add(canvas, text, textLeft, i * Row);
            }
        }

        /// <summary>
        /// Positions are relative to the canvas's top-left corner, in device-independent pixels.
        /// </summary>
        private static void Add(Canvas canvas, UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            canvas.Children.Add(element);
        }
    }
}
