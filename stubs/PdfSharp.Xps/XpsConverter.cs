// Stand-in for PdfSharp.Xps (the PDFsharp XPS add-on, not served by any registry; PDFsharp itself
// is served without it), with only the member CamEasy calls: XpsConverter.Convert(xps, pdf,
// docIndex). It writes a plain PDF with one page per fixed page of the XPS document, of the same
// size, carrying the page's text (the Glyphs runs, in Helvetica at their position and size);
// drawings and images of the XPS page are not carried over.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Converts the fixed document docIndex (0 = first) of the XPS file to a PDF file.
        /// </summary>
        public static void Convert(string xpsFilename, string pdfFilename, int docIndex)
        {
            List<XpsSeite> seiten;
            using (var zip = ZipFile.OpenRead(xpsFilename))
            {
                seiten = LeseSeiten(zip, docIndex);
            }

            SchreibePdf(seiten, pdfFilename);
        }

        private sealed class XpsText
        {
            public double X;
            public double Y;
            public double Größe;
            public string Text;
        }

        private sealed class XpsSeite
        {
            public double Breite = 816;
            public double Höhe = 1056;
            public List<XpsText> Texte = new List<XpsText>();
        }

        private static ZipArchiveEntry Eintrag(ZipArchive zip, string pfad)
        {
            string name = Uri.UnescapeDataString(pfad).TrimStart('/');
            return zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, name, StringComparison.OrdinalIgnoreCase));
        }

        private static string Auflösen(string basisPfad, string relativ)
        {
            if (relativ.StartsWith("/"))
                return relativ;
            string ordner = basisPfad.Contains("/") ? basisPfad.Substring(0, basisPfad.LastIndexOf('/') + 1) : "/";
            var teile = new List<string>();
            foreach (var teil in (ordner + relativ).Split('/'))
            {
                if (teil == "..") { if (teile.Count > 0) teile.RemoveAt(teile.Count - 1); }
                else if (teil != "." && teil.Length > 0) teile.Add(teil);
            }
            return "/" + string.Join("/", teile);
        }

        private static XDocument Lade(ZipArchiveEntry eintrag)
        {
            using (var stream = eintrag.Open())
                return XDocument.Load(stream);
        }

        private static List<XpsSeite> LeseSeiten(ZipArchive zip, int docIndex)
        {
            // Sequence: FixedDocumentSequence -> DocumentReference(Source) -> FixedDocument -> PageContent(Source)
            var seqEintrag = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".fdseq", StringComparison.OrdinalIgnoreCase));
            var dokumente = new List<string>();
            if (seqEintrag != null)
            {
                string seqPfad = "/" + seqEintrag.FullName;
                dokumente.AddRange(Lade(seqEintrag).Root.Elements().Where(e => e.Name.LocalName == "DocumentReference")
                    .Select(e => Auflösen(seqPfad, (string)e.Attribute("Source"))));
            }
            else
            {
                dokumente.AddRange(zip.Entries.Where(e => e.FullName.EndsWith(".fdoc", StringComparison.OrdinalIgnoreCase)).Select(e => "/" + e.FullName));
            }

            if (docIndex < 0 || docIndex >= dokumente.Count)
                throw new ArgumentOutOfRangeException(nameof(docIndex));

            string docPfad = dokumente[docIndex];
            var doc = Lade(Eintrag(zip, docPfad) ?? throw new InvalidDataException("Missing part " + docPfad));

            var seiten = new List<XpsSeite>();
            foreach (var pageContent in doc.Root.Elements().Where(e => e.Name.LocalName == "PageContent"))
            {
                string seitenPfad = Auflösen(docPfad, (string)pageContent.Attribute("Source"));
                var seiteXml = Lade(Eintrag(zip, seitenPfad) ?? throw new InvalidDataException("Missing part " + seitenPfad)).Root;

                var seite = new XpsSeite
                {
                    Breite = Zahl(seiteXml.Attribute("Width"), 816),
                    Höhe = Zahl(seiteXml.Attribute("Height"), 1056)
                };

                foreach (var glyphs in seiteXml.Descendants().Where(e => e.Name.LocalName == "Glyphs"))
                {
                    string text = (string)glyphs.Attribute("UnicodeString");
                    if (string.IsNullOrEmpty(text))
                        continue;
                    if (text.StartsWith("{}"))
                        text = text.Substring(2);

                    double versatzX = 0, versatzY = 0;
                    // Only the translation (fifth and sixth values) of each RenderTransform on the
                    // run and its ancestors is summed; scaling, rotation and transforms given as
                    // resource references are dropped, whereas the PDFsharp XPS add-on applies the
                    // whole matrices.
                    foreach (var vorfahr in glyphs.AncestorsAndSelf())
                    {
                        var transform = (string)vorfahr.Attribute("RenderTransform");
                        var werte = transform?.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (werte != null && werte.Length == 6)
                        {
                            versatzX += double.Parse(werte[4], CultureInfo.InvariantCulture);
                            versatzY += double.Parse(werte[5], CultureInfo.InvariantCulture);
                        }
                    }

                    seite.Texte.Add(new XpsText
                    {
                        X = Zahl(glyphs.Attribute("OriginX"), 0) + versatzX,
                        Y = Zahl(glyphs.Attribute("OriginY"), 0) + versatzY,
                        Größe = Zahl(glyphs.Attribute("FontRenderingEmSize"), 12),
                        Text = text
                    });
                }

                seiten.Add(seite);
            }

            return seiten;
        }

        private static double Zahl(XAttribute attribut, double vorgabe)
        {
            double wert;
            return attribut != null && double.TryParse((string)attribut, NumberStyles.Float, CultureInfo.InvariantCulture, out wert) ? wert : vorgabe;
        }

        // XPS units are 1/96 inch, PDF units 1/72 inch; PDF y grows upwards.
        private const double Faktor = 72.0 / 96.0;

        private static string F(double wert)
        {
            return wert.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Characters outside printable ASCII and 160 to 255 are written as '?', where the add-on
        /// keeps all text by embedding the document's own fonts.
        /// </summary>
        private static string PdfText(string text)
        {
            var sb = new StringBuilder("(");
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c >= 32 && c < 127) sb.Append(c);
                else if (c >= 160 && c < 256) sb.Append('\\').Append(System.Convert.ToString(c, 8));
                else sb.Append('?');
            }
            return sb.Append(')').ToString();
        }

        private static void SchreibePdf(List<XpsSeite> seiten, string pdfFilename)
        {
            // objects: 1 catalog, 2 pages, 3 font, then per page: page object, content stream
            var objekte = new List<string>();
            var kinder = new List<string>();
            for (int i = 0; i < seiten.Count; i++)
                kinder.Add((4 + 2 * i) + " 0 R");

            objekte.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objekte.Add("<< /Type /Pages /Kids [" + string.Join(" ", kinder) + "] /Count " + seiten.Count + " >>");
            objekte.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");

            for (int i = 0; i < seiten.Count; i++)
            {
                var seite = seiten[i];
                double breite = seite.Breite * Faktor, höhe = seite.Höhe * Faktor;

                var inhalt = new StringBuilder();
                // Fill colour, glyph indices and advance widths are not read: each run becomes one
                // Helvetica string in the default black, so colour and spacing can differ from the
                // page the add-on would render.
                foreach (var text in seite.Texte)
                {
                    inhalt.Append("BT /F1 ").Append(F(text.Größe * Faktor)).Append(" Tf ")
                          .Append(F(text.X * Faktor)).Append(' ').Append(F(höhe - text.Y * Faktor)).Append(" Td ")
                          .Append(PdfText(text.Text)).Append(" Tj ET\n");
                }

                objekte.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + F(breite) + " " + F(höhe) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                string strom = inhalt.ToString();
                objekte.Add("<< /Length " + Encoding.GetEncoding(28591).GetByteCount(strom) + " >>\nstream\n" + strom + "endstream");
            }

            var latin1 = Encoding.GetEncoding(28591);
            using (var fs = new FileStream(pdfFilename, FileMode.Create))
            {
                var offsets = new List<long>();
                Action<string> schreibe = s => { var b = latin1.GetBytes(s); fs.Write(b, 0, b.Length); };

                schreibe("%PDF-1.4\n");
                for (int i = 0; i < objekte.Count; i++)
                {
                    offsets.Add(fs.Position);
                    schreibe((i + 1) + " 0 obj\n" + objekte[i] + "\nendobj\n");
                }

                long xref = fs.Position;
                var sb = new StringBuilder();
                sb.Append("xref\n0 ").Append(objekte.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                    sb.Append(offset.ToString("D10")).Append(" 00000 n \n");
                sb.Append("trailer\n<< /Size ").Append(objekte.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                schreibe(sb.ToString());
            }
        }
    }
}
