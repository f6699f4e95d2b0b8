// Stand-in for the Paroxe PDF renderer: src only names PDFPage and PDFColoredRect.
namespace Paroxe.PdfRenderer
{
    public class PDFPage
    {
    }

    public class PDFColoredRect
    {
    }
}
