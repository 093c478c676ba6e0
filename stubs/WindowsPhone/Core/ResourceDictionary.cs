// Stand-in for System.Windows.ResourceDictionary: keyed resources. (Skeleton: the core stand-in
// grows it.)
using System.Collections.Generic;

namespace System.Windows
{
    public class ResourceDictionary : Dictionary<object, object>
    {
    }
}
