// Stand-in for the screen-capture host's library, IIXCapLib.dll, which can't be had:
// only the interface that the plug-in implements and the host calls.
using System.Drawing;

namespace IIXCapLib.Base
{
    public interface IPluginBaseBmpConverter
    {
        void Begin();

        Bitmap BitmapConverter(Bitmap srcBmp);

        string Caption { get; }

        void End();

        string Name { get; }
    }
}
