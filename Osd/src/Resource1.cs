/*
 * The bitmaps the OSD draws: the flow-direction arrows In_1..In_6 / Gegen_1..Gegen_6 (one pair per
 * OSD colour id, drawn at 50x50) and the PushBuddy logo of the overview (drawn at 120x180). They are
 * PNG files in src/Resources, embedded into the assembly; the ones in the repo are blank
 * (transparent) placeholders of those sizes. Like a resx designer class, every access returns a
 * new Bitmap that the caller owns.
 */
using System.Drawing;
using System.IO;

namespace Osd
{
    internal class Resource1
    {
        internal static Bitmap In_1 => GetBitmap("In_1");
        internal static Bitmap In_2 => GetBitmap("In_2");
        internal static Bitmap In_3 => GetBitmap("In_3");
        internal static Bitmap In_4 => GetBitmap("In_4");
        internal static Bitmap In_5 => GetBitmap("In_5");
        internal static Bitmap In_6 => GetBitmap("In_6");
        internal static Bitmap Gegen_1 => GetBitmap("Gegen_1");
        internal static Bitmap Gegen_2 => GetBitmap("Gegen_2");
        internal static Bitmap Gegen_3 => GetBitmap("Gegen_3");
        internal static Bitmap Gegen_4 => GetBitmap("Gegen_4");
        internal static Bitmap Gegen_5 => GetBitmap("Gegen_5");
        internal static Bitmap Gegen_6 => GetBitmap("Gegen_6");
        internal static Bitmap PushBuddy180 => GetBitmap("PushBuddy180");

        private static Bitmap GetBitmap(string name)
        {
            using (Stream stream = typeof(Resource1).Assembly.GetManifestResourceStream("Osd.Resources." + name + ".png"))
            {
                if (stream == null)
                    throw new FileNotFoundException("Resource fehlt: " + name);
                // GDI+ needs the stream for the bitmap's lifetime, so the pixels are copied out.
                using (Bitmap bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }
    }
}
