using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYROTRO.Additional
{
    /// <summary>
    /// Parses a device's connector list and sizes its block.
    /// </summary>
    public static class BlockCalculations
    {
        private static readonly Regex ConnectorsRegex =
            new Regex(@"(([^\\][^:]+)(:)(\d+)(_)((^$)|([^(]*))?([(])(.[^\\]*)?([\\])?)");

        /// <summary>
        /// The entries of "Layer:Quantity_ConnectorInfo(Description\..." whose layer is in
        /// typesOfSignal; an empty typesOfSignal keeps every entry. "No" gives none. A layer never
        /// starts with "\", so a list merged with a doubled "\" reads the same.
        /// </summary>
        public static List<Connector> GetConnectors(string connectors, List<string> typesOfSignal)
        {
            var list = new List<Connector>();
            foreach (Match match in ConnectorsRegex.Matches(connectors))
            {
                var connector = new Connector
                {
                    Layer = match.Groups[2].Value,
                    Quantity = match.Groups[4].Value,
                    ConnectorInfo = match.Groups[6].Value,
                    Description = match.Groups[10].Value
                };
                if (typesOfSignal.Count == 0 || typesOfSignal.Contains(connector.Layer))
                {
                    list.Add(connector);
                }
            }
            return list;
        }

        /// <summary>
        /// The block height in millimetres: the top space, then one SpaceHeight per row of the
        /// longer side, a SPACE entry being one row.
        /// </summary>
        public static double BlockHeight(List<Connector> ins, List<Connector> outs)
        {
            double spaceHeight = Properties.Settings.Default.SpaceHeight;
            double addSpace = 8 + (Properties.Settings.Default.AddFirstLastSpace ? spaceHeight - 4 : 0);
            int rows = Math.Max(ins.Sum(x => Convert.ToInt32(x.Quantity)), outs.Sum(x => Convert.ToInt32(x.Quantity)));
            return addSpace + rows * spaceHeight;
        }
    }
}
