/*
 * Loads a font stored as a manifest resource in the calling assembly into a private font
 * collection and returns its first family, or null if the resource is missing or holds no family.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Utilities
{
    public class Fonts
    {
        public static FontFamily GetFontFamilyFromResource(string fontName)
        {
            // GetCallingAssembly searches the assembly of the method that called this one, so the
            // name must be that assembly's full manifest resource name.
            Stream fontStream = Assembly.GetCallingAssembly().GetManifestResourceStream(fontName);
            if (fontStream != null)
            {
                // AddMemoryFont takes a pointer, so the bytes are read into an array and then
                // copied into unmanaged memory of the stream's length.
                IntPtr data = Marshal.AllocCoTaskMem((int)fontStream.Length);
                byte[] fontdata = new byte[fontStream.Length];
                fontStream.Read(fontdata, 0, (int)fontStream.Length);
                Marshal.Copy(fontdata, 0, data, (int)fontStream.Length);
                PrivateFontCollection pfc = new PrivateFontCollection(); pfc.AddMemoryFont(data, (int)fontStream.Length);
                fontStream.Close();
                if (pfc.Families.Length == 0)
                    return null;
                return pfc.Families[0];
            }
            return null;
        }
    }
}
