// Stand-in for Syncfusion.Pdf's PdfDocument, PdfSection(Collection), PdfSectionPageCollection and PdfPage: a
// document of sections of pages, written with PDFsharp; Save puts the finished PDF file on a stream.
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf;

public class PdfDocument : IDisposable
{
    internal readonly PdfSharp.Pdf.PdfDocument Inner = new();

    public PdfSectionCollection Sections { get; }

    public PdfDocument() => Sections = new PdfSectionCollection(this);

    public void Save(Stream stream)
    {
        foreach (var page in Sections.SelectMany(s => s.Pages)) page.Graphics.Inner.Dispose();
        Inner.Save(stream, false);
    }

    public void Close(bool completely) => Inner.Dispose();

    public void Dispose() => Inner.Dispose();
}

public class PdfSectionCollection(PdfDocument document) : List<PdfSection>
{
    public PdfSection Add()
    {
        var section = new PdfSection(document);
        Add(section);
        return section;
    }
}

public class PdfSection(PdfDocument document)
{
    public PdfSectionPageCollection Pages { get; } = new(document);
}

public class PdfSectionPageCollection(PdfDocument document) : List<PdfPage>
{
    public PdfPage Add()
    {
        var page = new PdfPage(document.Inner.AddPage());
        Add(page);
        return page;
    }
}

public class PdfPage
{
    readonly PdfSharp.Pdf.PdfPage inner;

    internal PdfPage(PdfSharp.Pdf.PdfPage page)
    {
        inner = page;
        Graphics = new PdfGraphics(PdfSharp.Drawing.XGraphics.FromPdfPage(page));
    }

    public PdfGraphics Graphics { get; }

    // The whole page is the client area: the drawing origin is the page's top left corner.
    public SizeF GetClientSize() => new((float)inner.Width.Point, (float)inner.Height.Point);
}
