/*
 * Drives the real MainForm through Session, one test per user job: finding the camera, connecting,
 * transferring, deleting, settings, losing the camera, About and closing. Each test starts from a
 * fresh Session, whose card folder is the one CDSDK_CAMERA names. It fills the card, usually
 * writes Settings.xml, then calls Start and clicks buttons. It checks control texts, the status
 * bar, the message box texts that Session records in Boxes, and the files left on the card or in
 * the destination. The asserts rely on each click having finished its work by the time Click
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace LorreNix.GC.Tests
{
	/// <summary>One test for each job of shared/JOBS.md, driven through the main window.</summary>
	public class JobTests
	{
		[Fact]
		public void Start_ListsTheCardsCameraAndSearchesAgainOnF5()
		{
			using (Session s = new Session())
			{
				// No WriteSettings here, and Session deleted Settings.xml, so the window opens
				// with the default settings, and "<<" shows the settings panel open.
				s.Start();
				Assert.Equal("<<", s.Text("btnSettings"));
				Assert.Equal("EOS", s.Get<ComboBox>("cmxConnectCamera").Items[0]);
				Assert.Equal("Connect", s.Text("btnConnect"));
				Assert.Equal("Camera found.", s.Status);

				Directory.Delete(s.Card, true);
				// Raise calls the form's protected OnKeyDown directly, so F5 reaches the form
				// whichever control has focus; with the card gone the search finds nothing.
				Session.Raise(s.Form, "OnKeyDown", new KeyEventArgs(Keys.F5));
				Assert.Equal("(None)", s.Get<ComboBox>("cmxConnectCamera").Items[0]);
				Assert.Equal("Refresh", s.Text("btnConnect"));
			}
		}

		[Fact]
		public void Connect_OpensTheCameraAndDisconnectClosesIt()
		{
			using (Session s = new Session())
			{
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				Assert.Equal("Connected to EOS.", s.Status);
				Assert.True(s.Get<Button>("btnTransfer").Enabled && s.Get<Button>("btnDeleteAll").Enabled);
				// Before the first connect the button reads "Connect" with no ampersand, and after
				// a disconnect it reads "&Connect" with one, so each text is compared exactly.
				Assert.Equal("&Disconnect", s.Text("btnConnect"));

				s.Click("btnConnect");
				Assert.Equal("Disconnected.", s.Status);
				Assert.False(s.Get<Button>("btnTransfer").Enabled || s.Get<Button>("btnDeleteAll").Enabled);
				Assert.Equal("&Connect", s.Text("btnConnect"));
			}
		}

		[Fact]
		public void Transfer_CopiesPicturesMovieAndVoiceNoteAndRotates()
		{
			using (Session s = new Session())
			{
				// Jpeg(6) carries an EXIF orientation that needs a quarter turn, which the
				// expected 16x32 size of the result shows, while Jpeg(0) carries no EXIF block at
				// all.
				s.AddFile("IMG_0001.JPG", Session.Jpeg(6));
				s.AddFile("IMG_0002.JPG", Session.Jpeg(0));
				s.AddFile("IMG_0002.WAV", new byte[100]);
				s.AddFile("MVI_0003.AVI", new byte[5000]);
				byte[] damaged = Session.Jpeg(6);
				// Halving the bytes leaves a JPEG that cannot be rotated; it is still counted and
				// copied under its own name.
				Array.Resize(ref damaged, damaged.Length / 2);
				s.AddFile("IMG_0004.JPG", damaged);
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				List<string> labels = new List<string>();
				// Only the last label text is left when Click returns, so these handlers record
				// every text the two labels take along the way.
				s.Get<Label>("lblTransferStatus").TextChanged += delegate { labels.Add(s.Text("lblTransferStatus")); };
				s.Get<Label>("lblTransferImageStatus").TextChanged += delegate { labels.Add(s.Text("lblTransferImageStatus")); };
				s.Click("btnTransfer");

				// The count is 4 because the WAV belongs to IMG_0002 and is copied with it, not
				// counted. The same four names end up in the history.
				Assert.Equal("Transfered 4 images.", s.Text("lblTransferStatus"));
				// A picture that jpegtran cannot rotate keeps its original.
				Assert.Equal(new string[] { "IMG_0001_R.JPG", "IMG_0002.JPG", "IMG_0002.WAV", "IMG_0004.JPG", "MVI_0003.AVI" }, s.DestFiles());
				using (Image rotated = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(s.Dest, "IMG_0001_R.JPG")))))
					Assert.Equal(new Size(16, 32), rotated.Size);
				Assert.Contains("Transfering image 1 of 4.", labels);
				Assert.Contains("Transfering image 4 of 4.", labels);
				Assert.Contains("Transfering: 50%", labels);
				// The bar advances one step per image, so four images end at 4.
				Assert.Equal(4, s.Get<ProgressBar>("pbTransfer").Value);
				History h = History.LoadFromFile();
				Assert.Equal(new object[] { "IMG_0001.JPG", "IMG_0002.JPG", "IMG_0004.JPG", "MVI_0003.AVI" }, h.ToArray());
			}
		}

		[Fact]
		public void DeleteAll_DeletesAllButAProtectedPicture()
		{
			using (Session s = new Session())
			{
				s.AddFile("IMG_0001.JPG", Session.Jpeg(0));
				// The read-only file is the one the program reports as protected; it stays on the
				// card, while the WAV of IMG_0003 goes with its picture.
				File.SetAttributes(s.AddFile("IMG_0002.JPG", Session.Jpeg(0)), FileAttributes.ReadOnly);
				s.AddFile("IMG_0003.JPG", Session.Jpeg(0));
				s.AddFile("IMG_0003.WAV", new byte[10]);
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				// Answers are used in order: Yes confirms the delete, and OK closes the protection
				// box that follows.
				s.Answers.Enqueue("Yes");
				s.Answers.Enqueue("OK");
				s.Click("btnDeleteAll");

				Assert.Equal(new string[] { "Do you really want to delete all images?", "Picture is protected!" }, s.Boxes);
				Assert.Equal(new string[] { "IMG_0002.JPG" }, s.CardFiles());
				Assert.Equal("Done!", s.Text("lblDeleteStatus"));
			}
		}

		[Fact]
		public void Settings_PanelToggles_DestinationIsCreated_SavedSettingsComeBack()
		{
			using (Session s = new Session())
			{
				s.WriteSettings(null);
				s.Start();
				s.Click("btnSettings");
				Assert.Equal(">>", s.Text("btnSettings"));
				// A closed panel lies beyond the client area, so its Left exceeds the width; an
				// open one fits inside it.
				Assert.True(s.Form.ClientSize.Width < s.Get<GroupBox>("gbxSettings").Left);
				s.Click("btnSettings");
				Assert.Equal("<<", s.Text("btnSettings"));
				Assert.True(s.Form.ClientSize.Width > s.Get<GroupBox>("gbxSettings").Right);

				string folder = Path.Combine(s.Root, "new/folder");
				TextBox destination = s.Get<TextBox>("txtDestination");
				// The folder is created when focus leaves the text box, and DoEvents lets those
				// focus messages run before the check; both levels of new/folder must appear.
				destination.Focus();
				destination.Text = folder;
				s.Get<CheckBox>("chkSettings").Focus();
				Application.DoEvents();
				Assert.True(Directory.Exists(folder));

				s.Get<CheckBox>("chkSettings").Checked = false;
				s.Get<CheckBox>("chkCreateImageSubfolders").Checked = true;
				s.Click("btnSettingsSave");
				// Closing and starting again builds a new MainForm that reads the saved file. With
				// chkSettings unchecked, it opens with the panel closed (">>").
				s.Form.Close();
				s.Start();
				Assert.Equal(">>", s.Text("btnSettings"));
				Assert.Equal(folder, s.Text("txtDestination"));
				Assert.True(s.Get<CheckBox>("chkCreateImageSubfolders").Checked);
				Assert.False(s.Get<CheckBox>("chkSettings").Checked);
			}
		}

		[Fact]
		public void CameraRemoved_DisconnectsAndSearchesAgain()
		{
			using (Session s = new Session())
			{
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				// The collection runs before the camera is removed, so the event callback must
				// have survived a garbage collection to report the removal.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Directory.Delete(s.Card, true);
				// The removal is reported through an event rather than a click, so the test polls,
				// with Session's 20-second limit.
				Session.WaitFor(() => s.Text("btnConnect") == "Refresh");

				Assert.Equal(new string[] { "Camera is no longer available." }, s.Boxes);
				Assert.Equal("Disconnected.", s.Status);
				Assert.Equal("(None)", s.Get<ComboBox>("cmxConnectCamera").Items[0]);
				Assert.False(s.Get<Button>("btnTransfer").Enabled);
			}
		}

		[Fact]
		public void About_ShowsReadMeAndOkClosesIt()
		{
			using (Session s = new Session())
			{
				s.WriteSettings(null);
				s.Start();
				string shown = null;
				// The About box is modal and blocks the Raise call, so a timer, whose ticks run in
				// the dialog's message loop, reads the text and clicks OK. It stops first so that
				// it cannot act on the box twice.
				System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
				t.Interval = 50;
				t.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f is AboutForm)
						{
							t.Stop();
							shown = f.Controls.Find("txtReadMe", true)[0].Text;
							((Button)f.Controls.Find("btnOk", true)[0]).PerformClick();
							return;
						}
					}
				};
				t.Start();
				Session.Raise(s.Get<StatusBar>("statusBar"), "OnClick", EventArgs.Empty);

				// ReadMe.txt is read relative to the working folder, which Session set to the
				// program's own folder.
				Assert.Equal(File.ReadAllText("ReadMe.txt"), shown);
				Assert.StartsWith("GetCanon!", shown);
				foreach (Form f in Application.OpenForms)
					Assert.False(f is AboutForm);
			}
		}

		[Fact]
		public void Close_IsRefusedDuringATransferAndClosesAfter()
		{
			using (Session s = new Session())
			{
				s.AddFile("IMG_0001.JPG", Session.Jpeg(0));
				s.AddFile("IMG_0002.JPG", Session.Jpeg(0));
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				// Close is requested while the first of two images is being transferred; the form
				// must refuse, let the transfer finish, and close only through btnClose
				// afterwards.
				s.Get<Label>("lblTransferStatus").TextChanged += delegate
				{
					if (s.Text("lblTransferStatus") == "Transfering image 1 of 2.")
						s.Form.Close();
				};
				s.Click("btnTransfer");
				Assert.False(s.Form.IsDisposed);
				Assert.Equal("Transfered 2 images.", s.Text("lblTransferStatus"));

				s.Click("btnClose");
				Assert.True(s.Form.IsDisposed);
			}
		}
	}
}
