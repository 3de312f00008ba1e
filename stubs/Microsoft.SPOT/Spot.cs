// Stand-in for the .NET Micro Framework's Microsoft.SPOT namespace: Debug.Print writes to standard
// output, and the resource classes look their objects up in the .NET resource manager. The namespaces
// that the programs import and use nothing from get one placeholder type each.
using System.Resources;

namespace Microsoft.SPOT
{
    public static class Debug
    {
        public static void Print(string text)
        {
            System.Console.WriteLine(text);
        }
    }

    public class EventArgs
    {
    }

    public class Font
    {
    }

    public static class ResourceUtility
    {
        public static object GetObject(ResourceManager resourceManager, System.Enum id)
        {
            return resourceManager.GetObject(id.ToString());
        }
    }
}

namespace Microsoft.SPOT.Presentation { internal class Placeholder { } }
namespace Microsoft.SPOT.Presentation.Controls { internal class Placeholder { } }
namespace Microsoft.SPOT.Presentation.Media { internal class Placeholder { } }
namespace Microsoft.SPOT.Presentation.Shapes { internal class Placeholder { } }
namespace Microsoft.SPOT.Touch { internal class Placeholder { } }
