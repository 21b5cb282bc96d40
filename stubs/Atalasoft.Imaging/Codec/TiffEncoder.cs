// Stand-in for Atalasoft DotImage (no registry serves it): the compression that
// ImageCollection.Save writes with.
using BitMiracle.LibTiff.Classic;

namespace Atalasoft.Imaging.Codec
{
	/// <summary>Each value is LibTiff's code for that compression.</summary>
	public enum TiffCompression
	{
		G4FaxEncoding = Compression.CCITTFAX4
	}

	public class TiffEncoder
	{
		internal readonly TiffCompression Compression;

		public TiffEncoder(TiffCompression compression)
		{
			Compression = compression;
		}
	}
}
