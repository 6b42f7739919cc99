namespace CYROTRO.Additional
{
    /// <summary>
    /// A dynamic connector glued to a stub of a block that is redrawn: the stub's left edge in the
    /// group (X1), the distances of its ends below the group's top (Y1, Y2), the group's left edge
    /// on the page (XForm) and the connector's name on the page (ID).
    /// </summary>
    public class GluedConnector
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double Y2 { get; set; }
        public double XForm { get; set; }
        public string ID { get; set; }
    }
}
