// Stand-in for Syncfusion.Pdf.Graphics (PdfGraphics, PdfTrueTypeFont, PdfFontStyle, PdfBrush(es), PdfSolidBrush,
// PdfColor, PdfBitmap, PdfStringFormat and its alignments): text in a TrueType font read from a stream and
// images, drawn on the page with PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics;

public enum PdfFontStyle { Regular, Bold }
public enum PdfTextAlignment { Left, Center, Right }
public enum PdfVerticalAlignment { Top, Middle, Bottom }

public class PdfGraphics
{
    internal readonly XGraphics Inner;

    internal PdfGraphics(XGraphics graphics) => Inner = graphics;

    // The point is the top left corner of the text.
    public void DrawString(string s, PdfTrueTypeFont font, PdfBrush brush, PointF point) =>
        Inner.DrawString(s, font.Inner, brush.Inner, new XPoint(point.X, point.Y), XStringFormats.TopLeft);

    // The image is drawn at its own size with its top left corner at (x, y).
    public void DrawImage(PdfBitmap image, float x, float y) => Inner.DrawImage(image.Inner, x, y);
}

public class PdfTrueTypeFont
{
    internal readonly XFont Inner;

    // The stream is read from its start, so one font stream can back several fonts.
    public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style)
    {
        if (fontStream.CanSeek) fontStream.Position = 0;
        using var bytes = new MemoryStream();
        fontStream.CopyTo(bytes);
        var family = StreamFonts.Add(bytes.ToArray());
        Inner = new XFont(family, size, style == PdfFontStyle.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));
    }

    // The line height: the distance between the base lines of two lines of text.
    public float Height => (float)Inner.GetHeight();
}

// Gives PDFsharp the font files read from streams, by a family name made from their content.
sealed class StreamFonts : IFontResolver
{
    static readonly Dictionary<string, byte[]> fonts = new();

    static StreamFonts() => GlobalFontSettings.FontResolver = new StreamFonts();

    public static string Add(byte[] data)
    {
        var name = "stream-font-" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(data));
        lock (fonts) fonts[name] = data;
        return name;
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        lock (fonts) return fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName, bold, italic) : null;
    }

    public byte[] GetFont(string faceName)
    {
        lock (fonts) return fonts.GetValueOrDefault(faceName);
    }
}

public struct PdfColor(byte a, byte r, byte g, byte b)
{
    internal XColor Inner => XColor.FromArgb(a, r, g, b);

    public static implicit operator PdfColor(Color color) => new(color.A, color.R, color.G, color.B);
}

public abstract class PdfBrush
{
    internal abstract XBrush Inner { get; }
}

public class PdfSolidBrush(PdfColor color) : PdfBrush
{
    internal override XBrush Inner => new XSolidBrush(color.Inner);
}

public static class PdfBrushes
{
    public static PdfBrush Black => new PdfSolidBrush(Color.FromArgb(255, 0, 0, 0));
}

public class PdfBitmap(Stream stream)
{
    internal readonly XImage Inner = XImage.FromStream(stream);
}

public class PdfStringFormat
{
    public PdfTextAlignment Alignment { get; set; }
    public PdfVerticalAlignment LineAlignment { get; set; }
}
