// Stand-in for Atalasoft DotImage (no registry serves it): pages saved as one multi-page TIFF by
// BitMiracle.LibTiff.NET.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Atalasoft.Imaging.Codec;
using BitMiracle.LibTiff.Classic;

namespace Atalasoft.Imaging
{
	public class ImageCollection : Collection<AtalaImage>
	{
		/// <summary>
		/// Writes the pages in order, one TIFF directory each, 1 bit a pixel with the encoder's
		/// compression. A pixel darker than mid-grey becomes black.
		/// </summary>
		public void Save(string fileName, TiffEncoder encoder, object progress)
		{
			using (Tiff tiff = Tiff.Open(fileName, "w"))
			{
				for (int page = 0; page < Count; page++)
				{
					Bitmap bitmap = this[page].Bitmap;
					int width = bitmap.Width, height = bitmap.Height;
					tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
					tiff.SetField(TiffTag.PAGENUMBER, page, Count);
					tiff.SetField(TiffTag.IMAGEWIDTH, width);
					tiff.SetField(TiffTag.IMAGELENGTH, height);
					tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
					tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
					tiff.SetField(TiffTag.COMPRESSION, (Compression)encoder.Compression);
					tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
					tiff.SetField(TiffTag.ROWSPERSTRIP, height);
					tiff.SetField(TiffTag.XRESOLUTION, bitmap.HorizontalResolution);
					tiff.SetField(TiffTag.YRESOLUTION, bitmap.VerticalResolution);
					tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);

					BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					int[] pixels = new int[width];
					byte[] row = new byte[(width + 7) / 8];
					for (int y = 0; y < height; y++)
					{
						Marshal.Copy(data.Scan0 + y * data.Stride, pixels, 0, width);
						Array.Clear(row, 0, row.Length);
						for (int x = 0; x < width; x++)
						{
							int p = pixels[x];
							if (((p >> 16 & 0xFF) * 299 + (p >> 8 & 0xFF) * 587 + (p & 0xFF) * 114) / 1000 < 128)
								row[x / 8] |= (byte)(0x80 >> x % 8);
						}
						tiff.WriteScanline(row, y);
					}
					bitmap.UnlockBits(data);
					tiff.WriteDirectory();
				}
			}
		}
	}
}
