/*
 * Lists animation easing curves. Step is 0 and Linear is 1, then Sine through Quintic take 2 to 6,
 * with the polynomial degree rising from two to five.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Proto.Core.Utilities;
using Proto.Core.Controls;
using PhotoshopFile;
using ProtoCore.Plugins.Ftp;

using System.Drawing.Imaging;

using YourFavouriteNamespace;

namespace YourFavouriteNamespace
{
    public enum EasingType
    {
        Step = 0,
        Linear = 1,
        Sine,
        Quadratic,
        Cubic,
        Quartic,
        Quintic
    }
}
