namespace CYROTRO.Additional
{
    /// <summary>
    /// A layer of Layers.txt offered as a check box.
    /// </summary>
    public class CustomLayer
    {
        public bool IsSelected { get; set; }
        public string Layer { get; set; }
    }
}
