/*
 * Supplies the colored rectangles to draw behind a given PDF page.
 */
using System.Collections.Generic;

namespace Paroxe.PdfRenderer
{
	public interface IPDFColoredRectListProvider
	{
		IList<PDFColoredRect> GetBackgroundColoredRectList( PDFPage page );
	}
}
