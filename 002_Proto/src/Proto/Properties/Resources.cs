using System.Drawing;
using System.IO;
using System.Reflection;

namespace Proto.Properties
{
    /// <summary>
    /// The program's own images, sounds and default theme. The images are blank placeholders and the
    /// sounds silent ones.
    /// </summary>
    internal static class Resources
    {
        /// <summary>A new bitmap on each get, since callers rotate it in place.</summary>
        internal static Bitmap arrow
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap newArrow
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap crash
        {
            get { return new Bitmap(48, 48); }
        }

        internal static Stream JobDone
        {
            get { return SilentWave(); }
        }

        internal static Stream JobFailed
        {
            get { return SilentWave(); }
        }

        internal static string DefaultZuneTheme
        {
            get
            {
                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Proto.Properties.DefaultZuneTheme.xml")))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>A tenth of a second of silence: 8 kHz, 8 bit, mono PCM.</summary>
        private static Stream SilentWave()
        {
            const int samples = 800;
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(new[] { 'R', 'I', 'F', 'F' });
            w.Write(36 + samples);
            w.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(8000);
            w.Write(8000);
            w.Write((short)1);
            w.Write((short)8);
            w.Write(new[] { 'd', 'a', 't', 'a' });
            w.Write(samples);
            for (int i = 0; i < samples; i++)
                w.Write((byte)128);
            w.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
