using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Atalasoft.Imaging;
using BitMiracle.LibTiff.Classic;
using TifCombine;
using Xunit;

public class Form1Tests : IDisposable
{
	readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
	readonly Form1 form = new Form1();

	public void Dispose()
	{
		form.Dispose();
		Directory.Delete(root, true);
	}

	object Field(string name) => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	void Set(string name, object value) => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
	void Call(string name, params object[] args) => typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
	void Check(string box) => ((CheckBox)Field(box)).Checked = true;
	string[] Listed() => ((ListView)Field("lvw1")).Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();

	/// <summary>A small page file, black or white, in PNG whatever its extension.</summary>
	string Page(string name, Color color, string dir = null)
	{
		string path = Path.Combine(Directory.CreateDirectory(dir ?? root).FullName, name);
		using (Bitmap bitmap = new Bitmap(16, 4))
		{
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			bitmap.Save(path, ImageFormat.Png);
		}
		return path;
	}

	/// <summary>What button1_Click does once the folder is chosen.</summary>
	void Scan(string dir)
	{
		Set("sDir", dir);
		Call("scanDir", dir);
	}

	/// <summary>What button2_Click does, with go run on this thread.</summary>
	void Go()
	{
		ListView list = (ListView)Field("lvw1");
		Set("currImage", list.Items[0].Text);
		Set("ImgCol", new ImageCollection());
		((ProgressBar)Field("pb1")).Maximum = list.Items.Count;
		Call("go");
	}

	/// <summary>The first byte of each page, checking every page is Group 4.</summary>
	static byte[] FirstBytes(string file)
	{
		using (Tiff tiff = Tiff.Open(file, "r"))
		{
			byte[] firsts = new byte[tiff.NumberOfDirectories()];
			for (short page = 0; page < firsts.Length; page++)
			{
				tiff.SetDirectory(page);
				Assert.Equal(Compression.CCITTFAX4, (Compression)tiff.GetField(TiffTag.COMPRESSION)[0].ToInt());
				byte[] row = new byte[tiff.ScanlineSize()];
				tiff.ReadScanline(row, 0);
				firsts[page] = row[0];
			}
			return firsts;
		}
	}

	[Fact]
	public void Window_OpensWithItsIcon()
	{
		Assert.Equal("Tif Combiner", form.Text);
		Assert.Equal(16, form.Icon.Width);
	}

	[Fact]
	public void Scan_ListsNamesEndingInADigit_AndSubfoldersOnlyWhenAsked()
	{
		string doc2 = Page("doc.002", Color.White), doc1 = Page("doc.001", Color.White);
		Page("doc.tif", Color.White);
		File.WriteAllText(Path.Combine(root, "readme.txt"), "");
		string sub = Page("page.001", Color.White, Path.Combine(root, "sub"));

		Scan(root);
		Assert.Equal(new[] { doc1, doc2 }, Listed());
		Assert.Equal("2 Files", ((Label)Field("lblFiles")).Text);

		Check("chkRec");
		Assert.Equal(new[] { doc1, doc2, sub }, Listed());
	}

	[Fact]
	public void Go_SameFolder_CombinesEachGroupInListOrder()
	{
		Page("doc.002", Color.White);
		Page("other.001", Color.White);
		Page("doc.001", Color.Black);
		Check("chkSame");
		Scan(root);

		Go();

		Assert.Equal(new byte[] { 0xFF, 0 }, FirstBytes(Path.Combine(root, "doc.tif")));
		Assert.Single(FirstBytes(Path.Combine(root, "other.tif")));
	}

	[Fact]
	public void Go_TargetFolder_WritesThereOnly()
	{
		Page("doc.001", Color.White);
		string target = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
		Set("tDir", target);
		Scan(root);

		Go();

		Assert.Single(FirstBytes(Path.Combine(target, "doc.tif")));
		Assert.False(File.Exists(Path.Combine(root, "doc.tif")));
	}

	[Fact]
	public void Go_AutoInc_TakesTheNextFreeNumberedName()
	{
		Page("doc.001", Color.White);
		Page("other.001", Color.White);
		File.WriteAllText(Path.Combine(root, "doc.tif"), "kept");
		File.WriteAllText(Path.Combine(root, "other.tif"), "kept");
		Check("chkSame");
		Check("chkInc");
		Scan(root);

		Go();
		Go();

		foreach (string name in new[] { "doc", "other" })
		{
			Assert.Equal("kept", File.ReadAllText(Path.Combine(root, name + ".tif")));
			Assert.Single(FirstBytes(Path.Combine(root, name + "-1.tif")));
			Assert.Single(FirstBytes(Path.Combine(root, name + "-2.tif")));
		}
	}
}
