/*
 * Geometry of device blocks as DrawDevice draws them: the body rectangle, a 6 mm stub per
 * connector on its left (IN) or right (OUT) edge, the description label inside the body on the
 * stub's line, and the connector label outside, 2 mm above it. Points are in inches; a point
 * inside a group is local to the group's bottom-left corner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYROTRO.Additional;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Geometry
{
    public static class StaticGeometry
    {
        public class GalririoPoint
        {
            public double X { get; set; }
            public double Y { get; set; }

            public GalririoPoint(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        private const double Mm = 1 / 25.4;

        /// <summary>
        /// True when the page point p lies right of the middle of the block's body, the OUT side.
        /// </summary>
        public static bool IsNormalPosition(Shape block, GalririoPoint p, Application app)
        {
            block.BoundingBox(1, out double left, out double _, out double _, out double _);
            GetBody(block, out double bodyLeft, out double bodyRight);
            return p.X >= left + (bodyLeft + bodyRight) / 2;
        }

        /// <summary>
        /// True when the page point p lies within the shape's bounding box.
        /// </summary>
        public static bool IsPointInsideExtends3d(GalririoPoint p, Shape shape)
        {
            shape.BoundingBox(1, out double left, out double bottom, out double right, out double top);
            return p.X >= left && p.X <= right && p.Y >= bottom && p.Y <= top;
        }

        /// <summary>
        /// The connector at the stub of the device group nearest to the group-local point p: the
        /// device's sysname, model and location, and the stub's labels.
        /// </summary>
        public static ConnectorInfo GetConnectorInfo(GalririoItem avi, Shape device, GalririoPoint p, Application app, string layerName = "")
        {
            List<Shape> children = device.Shapes.Cast<Shape>().ToList();
            double[] stub = children.Select(Box).Where(b => b[1] == b[3])
                .OrderBy(b => Math.Abs(b[1] - p.Y) + Math.Max(0, Math.Max(b[0] - p.X, p.X - b[2]))).First();
            GetBody(device, out double bodyLeft, out double bodyRight);
            bool outSide = stub[0] >= (bodyLeft + bodyRight) / 2;
            // The description label's middle is 8 mm inside the body edge, the connector label's
            // 9 mm outside it and 2 mm higher.
            List<Shape> labels = children.Where(c => Box(c)[1] != Box(c)[3] && !string.IsNullOrEmpty(c.Text)).ToList();
            return new ConnectorInfo
            {
                Sysname = avi.Sysname,
                Model = avi.Model,
                Location = avi.Location,
                Layer = layerName,
                Description = Nearest(labels, outSide ? bodyRight - 8 * Mm : bodyLeft + 8 * Mm, stub[1]).Text,
                Connector = Nearest(labels, outSide ? bodyRight + 9 * Mm : bodyLeft - 9 * Mm, stub[1] + 2 * Mm).Text
            };
        }

        private static Shape Nearest(List<Shape> labels, double x, double y)
        {
            return labels.OrderBy(l =>
            {
                double[] box = Box(l);
                return Math.Abs((box[0] + box[2]) / 2 - x) + Math.Abs((box[1] + box[3]) / 2 - y);
            }).First();
        }

        private static double[] Box(Shape shape)
        {
            shape.BoundingBox(1, out double left, out double bottom, out double right, out double top);
            return new[] { left, bottom, right, top };
        }

        /// <summary>
        /// The left and right edges, local to the group, of its largest 2-D child: the body. A
        /// shape without children is its own body.
        /// </summary>
        private static void GetBody(Shape block, out double bodyLeft, out double bodyRight)
        {
            block.BoundingBox(1, out double left, out double _, out double right, out double _);
            bodyLeft = 0;
            bodyRight = right - left;
            double area = -1;
            foreach (Shape child in block.Shapes)
            {
                double[] box = Box(child);
                if (child.OneD == 0 && (box[2] - box[0]) * (box[3] - box[1]) > area)
                {
                    area = (box[2] - box[0]) * (box[3] - box[1]);
                    bodyLeft = box[0];
                    bodyRight = box[2];
                }
            }
        }
    }
}
