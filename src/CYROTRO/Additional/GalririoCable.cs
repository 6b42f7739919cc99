/*
 * A cable record as the drawing stores it: thirteen fields joined by "||" in Data1 of a dynamic
 * connector or of a cable label group. A record with another number of fields throws, so callers
 * pass over connectors that carry no cable.
 */
using System;
using Microsoft.Office.Interop.Visio;

namespace CYROTRO.Additional
{
    public class GalririoCable
    {
        public string CableNumber { get; set; }
        public string SysnameOut { get; set; }
        public string ConnectorOut { get; set; }
        public string DescriptionOut { get; set; }
        public string ModelOut { get; set; }
        public string LocationOut { get; set; }
        public string SysnameIn { get; set; }
        public string ConnectorIn { get; set; }
        public string DescriptionIn { get; set; }
        public string ModelIn { get; set; }
        public string LocationIn { get; set; }
        public string CableType { get; set; }
        public string CableLength { get; set; }

        public GalririoCable(Shape shape) : this(shape.Data1)
        {
        }

        public GalririoCable(string data1)
        {
            string[] fields = data1.Split(new string[] { "||" }, StringSplitOptions.None);
            if (fields.Length != 13)
            {
                throw new FormatException("A cable record holds 13 fields, not " + fields.Length + ".");
            }
            CableNumber = fields[0];
            SysnameOut = fields[1];
            ConnectorOut = fields[2];
            DescriptionOut = fields[3];
            ModelOut = fields[4];
            LocationOut = fields[5];
            SysnameIn = fields[6];
            ConnectorIn = fields[7];
            DescriptionIn = fields[8];
            ModelIn = fields[9];
            LocationIn = fields[10];
            CableType = fields[11];
            CableLength = fields[12];
        }
    }
}
