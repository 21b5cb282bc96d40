// Stand-in for Atalasoft DotImage (no registry serves it): one page, decoded by System.Drawing.
using System.Drawing;
using System.IO;

namespace Atalasoft.Imaging
{
	public class AtalaImage
	{
		internal readonly Bitmap Bitmap;

		/// <summary>
		/// Decodes the page by its content, whatever the extension (doc.001), and leaves the file
		/// closed.
		/// </summary>
		public AtalaImage(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName))
			using (Image image = Image.FromStream(stream))
			{
				Bitmap = new Bitmap(image);
				// A page without a resolution keeps the copy's default.
				if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
					Bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
			}
		}
	}
}
