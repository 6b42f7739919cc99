using CYROTRO.Attributes.Classes;

namespace CYROTRO.Additional
{
    /// <summary>
    /// A parameter value of a manufacturer's model, read from the shared parameter database; the
    /// same row as a project attribute.
    /// </summary>
    public class GalririoItemParameter : ProjectAttribute
    {
    }
}
