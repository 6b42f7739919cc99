using System.Windows;

namespace CYROTRO
{
    /// <summary>
    /// The start: opens the command window, which hands each command to the running Visio.
    /// </summary>
    public partial class App : Application
    {
    }
}
