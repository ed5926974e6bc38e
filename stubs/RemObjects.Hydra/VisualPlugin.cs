// Stand-in for RemObjects Hydra, the plug-in framework through which a Delphi host loads
// .NET plug-ins. Not the real library: only the members that HdrGanttPlugin uses.
using System.Collections.Generic;
using System.Windows.Forms;

namespace RemObjects.Hydra
{
    /// <summary>A visual plug-in: a user control that the host places in its own window.</summary>
    public class VisualPlugin : UserControl
    {
        public bool KeyPreview { get; set; }

        public List<ToolStrip> Toolbars { get; } = new List<ToolStrip>();
    }
}

namespace RemObjects.Hydra.CrossPlatform
{
    /// <summary>Marks an interface that crosses between the host and the plug-in.</summary>
    public interface IHYCrossPlatformInterface
    {
    }
}
