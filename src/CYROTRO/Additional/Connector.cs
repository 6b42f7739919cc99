namespace CYROTRO.Additional
{
    /// <summary>
    /// One entry of a connector list: its signal layer, how many stubs it has, the connector type
    /// drawn outside the block and the description drawn inside.
    /// </summary>
    public class Connector
    {
        public string Layer { get; set; }
        public string Quantity { get; set; }
        public string ConnectorInfo { get; set; }
        public string Description { get; set; }

        public Connector()
        {
        }

        /// <summary>
        /// One stub of a connector picked on the drawing.
        /// </summary>
        public Connector(ConnectorInfo info)
        {
            Layer = info.Layer;
            Quantity = "1";
            ConnectorInfo = info.Connector;
            Description = info.Description;
        }
    }
}
