// Does the screen-capture host's part: loads the plug-in's DLL, finds its converter and runs
// one image through it.
using IIXCapLib.Base;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe <plug-in dll> <input image> <output bmp>");
                return;
            }

            Assembly assembly = Assembly.LoadFrom(args[0]);
            Type type = assembly.GetExportedTypes().First(t => typeof(IPluginBaseBmpConverter).IsAssignableFrom(t));
            IPluginBaseBmpConverter plugin = (IPluginBaseBmpConverter)Activator.CreateInstance(type);

            Console.WriteLine(plugin.Name);
            Console.WriteLine(plugin.Caption);
            plugin.Begin();
            using (Bitmap srcBmp = new Bitmap(args[1]))
            using (Bitmap dstBmp = plugin.BitmapConverter(srcBmp))
            {
                // BMP readers ignore the alpha byte, which stays 0 under Mono.
                dstBmp.Save(args[2], ImageFormat.Bmp);
                Console.WriteLine("{0}x{1} -> {2}x{3}", srcBmp.Width, srcBmp.Height, dstBmp.Width, dstBmp.Height);
            }
            plugin.End();
        }
    }
}
