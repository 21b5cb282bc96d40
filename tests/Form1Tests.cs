using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using TifCombine;
using Xunit;

public class Form1Tests : IDisposable
{
	readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
	readonly Form1 form = new Form1();
	readonly List<string> captions = new List<string>();
	volatile bool done;

	public Form1Tests()
	{
		form.Show();
		new Thread(CloseMessageBoxes) { IsBackground = true }.Start();
	}

	public void Dispose()
	{
		done = true;
		Control.CheckForIllegalCrossThreadCalls = false;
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

	/// <summary>Clicks Go, more than once if asked, and runs the form's messages until the go thread is done.</summary>
	void Go(int clicks = 1)
	{
		for (int click = 0; click < clicks; click++)
			((Button)Field("button2")).PerformClick();
		while (!form.Enabled)
			Application.DoEvents();
	}

	/// <summary>Closes each message box the program opens, as a user would, and notes its caption.</summary>
	void CloseMessageBoxes()
	{
		HashSet<Form> seen = new HashSet<Form>();
		while (!done)
		{
			try
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
					if (!(box is Form1) && box.IsHandleCreated && seen.Add(box))
					{
						lock (captions)
							captions.Add(box.Text);
						box.BeginInvoke(new MethodInvoker(box.Close));
					}
			}
			catch (InvalidOperationException)
			{
				// The list of forms changed while it was read.
			}
			Thread.Sleep(50);
		}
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
		// As under a debugger on Windows, a control touched from another thread throws. Mono's
		// message boxes touch the form too, so only a run without one can check this.
		Control.CheckForIllegalCrossThreadCalls = true;

		// The second click comes while the first run goes on.
		Go(clicks: 2);

		Assert.Empty(captions);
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
	public void Go_WithNothingListedOrNoTarget_WritesNothing()
	{
		Go();

		Page("doc.001", Color.White);
		Page("other.001", Color.White);
		Scan(root);
		// A name without a folder is saved in the working directory.
		string workingDirectory = Environment.CurrentDirectory;
		Environment.CurrentDirectory = root;
		Go();
		Environment.CurrentDirectory = workingDirectory;

		Assert.Equal(new[] { "No Target Directory" }, captions);
		Assert.Empty(Directory.GetFiles(root, "*.tif"));
	}

	[Fact]
	public void Go_UnreadablePageOrTarget_ShowsTheErrorAndWritesNothing()
	{
		string bad = Path.Combine(root, "bad.001");
		File.WriteAllText(bad, "not a page");
		Check("chkSame");
		Scan(root);
		Go();

		Assert.Equal(new[] { "Error in loop" }, captions);
		Assert.False(File.Exists(Path.Combine(root, "bad.tif")));

		captions.Clear();
		File.Delete(bad);
		Page("doc.001", Color.White);
		Check("chkRec");
		((CheckBox)Field("chkSame")).Checked = false;
		Set("tDir", Path.Combine(root, "missing"));
		Go();

		Assert.Equal(new[] { "Error saving" }, captions);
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
