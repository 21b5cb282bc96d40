/*
 * Combines numbered page files into multipage TIFF files. The user picks a source folder, and
 * scanDir fills a hidden list with the sorted paths that end in a digit, descending into
 * subfolders if asked. Go starts a worker thread that walks the list and groups consecutive files
 * sharing a folder and a name apart from the extension. It gathers each group's pages into ImgCol
 * and saves them as name.tif, in the source folder or the chosen target. A clash with an existing
 * file is resolved by overwriting or by a free "-N" suffix from findAppend, and the form is
 * re-enabled through Invoke when the thread ends.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using System.Threading;
using System.IO;

namespace TifCombine
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.FolderBrowserDialog FBD1;
		/// <summary>
		/// Path of the page last added to ImgCol; its folder and extensionless name form the key of
		/// the group being gathered.
		/// </summary>
		private string currImage;
		private string sDir;
		/// <summary>
		/// Stays null until a target folder is picked, which is how button2_Click tells that none
		/// was chosen.
		/// </summary>
		private string tDir;
		private ImageCollection ImgCol;
		/// <summary>
		/// Hidden list used only as storage for the scanned paths, in scan order.
		/// </summary>
		private System.Windows.Forms.ListView lvw1;
		private System.Windows.Forms.CheckBox chkRec;
		private System.Windows.Forms.Label lblFiles;
		private string curDir = "";
		private int count = 0;
		private System.Windows.Forms.CheckBox chkSame;
		private System.Windows.Forms.Button btnTarget;
		private System.Windows.Forms.Label lblTarget;
		private System.Windows.Forms.ProgressBar pb1;
		private System.Windows.Forms.CheckBox chkInc;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// An empty sDir tells chkRec_CheckedChanged that no source folder has been picked yet.
			sDir = currImage = "";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.FBD1 = new System.Windows.Forms.FolderBrowserDialog();
			this.lvw1 = new System.Windows.Forms.ListView();
			this.chkRec = new System.Windows.Forms.CheckBox();
			this.lblFiles = new System.Windows.Forms.Label();
			this.chkSame = new System.Windows.Forms.CheckBox();
			this.btnTarget = new System.Windows.Forms.Button();
			this.lblTarget = new System.Windows.Forms.Label();
			this.pb1 = new System.Windows.Forms.ProgressBar();
			this.chkInc = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(8, 8);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(136, 24);
			this.button1.TabIndex = 0;
			this.button1.Text = "Get Directory";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(144, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "-";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(8, 96);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(448, 24);
			this.button2.TabIndex = 2;
			this.button2.Text = "Go";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// lvw1
			// 
			this.lvw1.Location = new System.Drawing.Point(312, 40);
			this.lvw1.Name = "lvw1";
			this.lvw1.Size = new System.Drawing.Size(24, 16);
			this.lvw1.TabIndex = 3;
			this.lvw1.Visible = false;
			// 
			// chkRec
			// 
			this.chkRec.Location = new System.Drawing.Point(8, 40);
			this.chkRec.Name = "chkRec";
			this.chkRec.Size = new System.Drawing.Size(144, 24);
			this.chkRec.TabIndex = 4;
			this.chkRec.Text = "Include subdirectories?";
			this.chkRec.CheckedChanged += new System.EventHandler(this.chkRec_CheckedChanged);
			// 
			// lblFiles
			// 
			this.lblFiles.Location = new System.Drawing.Point(336, 40);
			this.lblFiles.Name = "lblFiles";
			this.lblFiles.Size = new System.Drawing.Size(40, 24);
			this.lblFiles.TabIndex = 5;
			this.lblFiles.Text = "0 Files";
			// 
			// chkSame
			// 
			this.chkSame.Location = new System.Drawing.Point(152, 40);
			this.chkSame.Name = "chkSame";
			this.chkSame.Size = new System.Drawing.Size(160, 24);
			this.chkSame.TabIndex = 6;
			this.chkSame.Text = "Rename to same directory";
			this.chkSame.CheckedChanged += new System.EventHandler(this.chkSame_CheckedChanged);
			// 
			// btnTarget
			// 
			this.btnTarget.Location = new System.Drawing.Point(8, 64);
			this.btnTarget.Name = "btnTarget";
			this.btnTarget.Size = new System.Drawing.Size(136, 24);
			this.btnTarget.TabIndex = 0;
			this.btnTarget.Text = "Target Directory";
			this.btnTarget.Click += new System.EventHandler(this.btnTarget_Click);
			// 
			// lblTarget
			// 
			this.lblTarget.Location = new System.Drawing.Point(144, 64);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.Size = new System.Drawing.Size(312, 23);
			this.lblTarget.TabIndex = 1;
			this.lblTarget.Text = "-";
			this.lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pb1
			// 
			this.pb1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pb1.Location = new System.Drawing.Point(0, 126);
			this.pb1.Name = "pb1";
			this.pb1.Size = new System.Drawing.Size(464, 23);
			this.pb1.Step = 1;
			this.pb1.TabIndex = 7;
			// 
			// chkInc
			// 
			this.chkInc.Location = new System.Drawing.Point(376, 40);
			this.chkInc.Name = "chkInc";
			this.chkInc.Size = new System.Drawing.Size(80, 16);
			this.chkInc.TabIndex = 8;
			this.chkInc.Text = "Auto Inc";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(464, 149);
			this.Controls.Add(this.chkInc);
			this.Controls.Add(this.pb1);
			this.Controls.Add(this.chkSame);
			this.Controls.Add(this.lblFiles);
			this.Controls.Add(this.chkRec);
			this.Controls.Add(this.lvw1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnTarget);
			this.Controls.Add(this.lblTarget);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Text = "Tif Combiner";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}
		/// <summary>
		/// Appends to lvw1 and never clears it, so callers clear the list before a fresh scan.
		/// </summary>
		private void scanDir(string dir)
		{
			try
			{
				// Sorted by name, so each group's pages sit together in order on any file system.
				string[] pathnames = Directory.GetFiles(dir);
				Array.Sort(pathnames, StringComparer.OrdinalIgnoreCase);
				foreach(string pathname in pathnames)
				{
					// Only names whose last character is a digit are kept, such as page.001 or
					// scan5.
					if (pathname.EndsWith("0") | pathname.EndsWith("1") | pathname.EndsWith("2") | pathname.EndsWith("3") | pathname.EndsWith("4") |
						pathname.EndsWith("5") | pathname.EndsWith("6") | pathname.EndsWith("7") | pathname.EndsWith("8") | pathname.EndsWith("9"))
					{
						if (Path.GetFileName(pathname) == "999996.001")
							count++;
						lvw1.Items.Add(pathname);
					}
				}
			
				// Subfolders are scanned after the folder's own files, so a group never mixes
				// pages from two folders.
				if (chkRec.Checked)
				{
					foreach (string dirName in Directory.GetDirectories(dir))
						scanDir(dirName);
				}
				lblFiles.Text =  lvw1.Items.Count.ToString() + " Files";
			}
			catch(Exception e)
			{
				// Each recursion level has its own catch, so an unreadable subfolder is reported
				// while its parent keeps scanning.
				MessageBox.Show(e.ToString());
			}

		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				DialogResult dr = FBD1.ShowDialog();
				if (dr==DialogResult.OK)
				{
					// Cleared first because scanDir only adds to the list.
					lvw1.Items.Clear();					
					sDir = FBD1.SelectedPath;
					label1.Text = sDir;
					scanDir(sDir);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error searching directories: " + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Go needs listed pages and a folder to write to.
			if (lvw1.Items.Count == 0)
				return;
			if (!chkSame.Checked && tDir == null)
			{
				MessageBox.Show("Choose a Target Directory or tick Rename to same directory.", "No Target Directory", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// The go thread reads the list, the folders and the boxes, so the form takes no input
			// until it ends.
			this.Enabled = false;
			pb1.Value = 0;
			// Seeding with the first path makes its key match on the first pass, so the loop
			// begins by adding a page instead of closing a group.
			currImage = lvw1.Items[0].Text;
			ImgCol = new ImageCollection();
			// With Step 1 and one PerformStep per item, the bar reaches Maximum on the last page.
			pb1.Maximum = lvw1.Items.Count;
			ThreadStart start = new ThreadStart(go);
			Thread th = new Thread(start);
			th.Name = "Go Thread";
			th.Start();
		}

		private void go()
		{
			// One encoder with Group 4 fax compression is shared by every save in the run.
			TiffEncoder te = new TiffEncoder(TiffCompression.G4FaxEncoding);

			try
			{
				try
				{
					foreach (ListViewItem lvi in lvw1.Items)
					{
						// pb1 belongs to the UI thread, so the step is marshalled through Invoke.
						Invoke(new MethodInvoker(pb1.PerformStep));
						// Key check: for D\a.001, D\a.002, D\b.001, the first two share the key
						// D\a; at b.001 the key changes, so D\a's two pages are saved as a.tif
						// before b.001 starts a new group.
						if ((Path.GetDirectoryName(lvi.Text) + @"\" + Path.GetFileNameWithoutExtension(lvi.Text))!=(Path.GetDirectoryName(currImage) + @"\" + Path.GetFileNameWithoutExtension(currImage)))
						{
							if (ImgCol.Count > 0)
							{
								// In the same-folder case, each group is saved beside its own
								// pages, even when they come from a subfolder.
								if (chkSame.Checked)
									curDir = Path.GetDirectoryName(currImage) + "\\";
								else if (!chkSame.Checked)
								{
									curDir = tDir;
									if (!curDir.EndsWith(@"\"))
										curDir += @"\";
								}

								if (File.Exists(curDir + Path.GetFileNameWithoutExtension(currImage) + ".tif" ))
								{
									bool increment = false;
									if (chkInc.Checked)
										increment = true;
									else if (!chkInc.Checked)
									{
										// Yes saves under a numbered name, No overwrites the file,
										// and Cancel leaves the loop without saving the group.
										DialogResult dialogResult = MessageBox.Show(string.Format("File: {0} already exists, increment file name?", curDir + Path.GetFileNameWithoutExtension(currImage) + ".tif"), "File Exists", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
										if (dialogResult==DialogResult.Yes)
											increment = true;
										else if (dialogResult == DialogResult.No)
											ImgCol.Save(curDir + Path.GetFileNameWithoutExtension(currImage)+".tif", te, null);
										else if (dialogResult == DialogResult.Cancel)
										{
											ImgCol.Clear();
											return;
										}
									}
									if (increment)
									{
										// Starts the search at suffix 1; the name is returned
										// without the extension.
										string nameFile = findAppend(curDir + Path.GetFileNameWithoutExtension(currImage), 1);
										ImgCol.Save(nameFile + ".tif", te, null);
									}
								}
								else
								{
									ImgCol.Save(curDir + Path.GetFileNameWithoutExtension(currImage)+".tif", te, null);
								}
								ImgCol.Clear();
							}
						}
						// A page that cannot be read throws to the catch below and ends the loop,
						// leaving earlier pages of its group in ImgCol.
						ImgCol.Add(new AtalaImage(lvi.Text));
						currImage = lvi.Text;
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("Error in go loop: " + ex.ToString(),"Error in loop", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			finally
			{
				// The loop saves a group only when the next key differs, so the last group is
				// saved here. A finally block runs on every exit from the loop; after Cancel, or when
				// the group's first page could not be read, the collection is empty and nothing is
				// saved.
				try
				{
					if (ImgCol.Count > 0)
					{
						if (chkSame.Checked)
							curDir = Path.GetDirectoryName(currImage) + "\\";
						else if (tDir != null)
						{
							curDir = tDir;
							if (!curDir.EndsWith(@"\"))
								curDir += @"\";
						}

						if (File.Exists(curDir + Path.GetFileNameWithoutExtension(currImage) + ".tif"))
						{
							bool increment = false;
							if (chkInc.Checked)
								increment = true;
							else if (!chkInc.Checked)
							{
								DialogResult dialogResult = MessageBox.Show(string.Format("File: {0} already exists, increment file name?", curDir + Path.GetFileNameWithoutExtension(currImage) + ".tif"), "File Exists", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
								if (dialogResult==DialogResult.Yes)
									increment = true;
								else if (dialogResult == DialogResult.No)
									ImgCol.Save(curDir + Path.GetFileNameWithoutExtension(currImage)+".tif", te, null);
							}
							if (increment)
							{
								string nameFile = findAppend(curDir + Path.GetFileNameWithoutExtension(currImage), 1);
								ImgCol.Save(nameFile + ".tif", te, null);
							}
						}
						else
						{
							ImgCol.Save(curDir + Path.GetFileNameWithoutExtension(currImage)+".tif", te, null);
						}
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("Error saving: " + ex.ToString(),"Error saving", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Emptied on every path so that a later run starts with no pages.
				ImgCol.Clear();
				// Runs on the UI thread to reset the bar and give the form back to the user.
				Invoke(new MethodInvoker(delegate
				{
					pb1.Value = 0;
					this.Enabled = true;
					this.Activate();
				}));
			}
		}
		/// <summary>
		/// Returns the first free pathname-x, without ".tif": if T\a-1.tif exists and T\a-2.tif
		/// does not, the call with x = 1 recurses once and returns T\a-2.
		/// </summary>
		private string findAppend(string pathname, int x)
		{
			string file = "";
			if (File.Exists(pathname + "-" + x + ".tif"))
				file = findAppend(pathname, x+=1);
			else
				file = pathname + "-" + x;
			return file;
		}

		private void chkSame_CheckedChanged(object sender, System.EventArgs e)
		{
			// The target folder stays in tDir when this box is ticked; it is only ignored while
			// the box is checked.
			if (chkSame.Checked)
			{
				btnTarget.Enabled = false;
				lblTarget.Text = "Same";
			}
			else if (!chkSame.Checked)
			{
				btnTarget.Enabled = true;
				lblTarget.Text = "-";
			}
		}

		private void btnTarget_Click(object sender, System.EventArgs e)
		{
			DialogResult dr = FBD1.ShowDialog();
			// A cancelled dialog leaves tDir and the label unchanged.
			if (dr==DialogResult.OK)
				lblTarget.Text = tDir = FBD1.SelectedPath;
		}

		private void chkRec_CheckedChanged(object sender, System.EventArgs e)
		{
			// Rescans at once so the list matches the new recursion setting.
			if (sDir!="")
			{
				lvw1.Items.Clear();
				scanDir(sDir);
			}
		}
	}
}
