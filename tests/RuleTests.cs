/*
 * Checks the rules that the jobs rest on, each through a fresh Session and the real window. It
 * covers the history filter and date subfolders, the rotation options, canceling, the automatic
 * chain from connect to close, declining a delete, the error for a card without DCIM, finding a
 * camera after Refresh, and the defaults that come from unreadable settings and history files.
 * Options change only through WriteSettings's delegate, on top of Session's destination with
 * ShowFolder and DeleteImages switched off, so each test names just the options it depends on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LorreNix.GC.Tests
{
	/// <summary>The rules and error paths that the jobs rest on.</summary>
	public class RuleTests
	{
		[Fact]
		public void OnlyNewImagesSkipsTheHistory_DateSubfoldersComeFromTheItemsTime()
		{
			using (Session s = new Session())
			{
				// The date is set in UTC at 10:00, so the local date stays 2004-05-06 for any
				// offset from -10 to +13 hours, and the subfolder name comes out yyyy-MM-dd.
				DateTime taken = new DateTime(2004, 5, 6, 10, 0, 0, DateTimeKind.Utc);
				File.SetLastWriteTimeUtc(s.AddFile("IMG_0001.JPG", Session.Jpeg(0)), taken);
				File.SetLastWriteTimeUtc(s.AddFile("IMG_0002.JPG", Session.Jpeg(0)), taken);
				// The history is saved before the window starts, so only IMG_0002 counts as new
				// and exactly one image is transferred, then appended to the history.
				History h = new History();
				h.Add("IMG_0001.JPG");
				h.SaveToFile();
				s.WriteSettings(delegate(Settings set) { set.TransferOnlyNew = true; set.CreateImagesDateSubfolders = true; });
				s.Start();
				s.Click("btnConnect");
				s.Click("btnTransfer");

				Assert.Equal("Transfered 1 images.", s.Text("lblTransferStatus"));
				Assert.Equal(new string[] { "2004-05-06/IMG_0002.JPG" }, s.DestFiles());
				Assert.Equal(new object[] { "IMG_0001.JPG", "IMG_0002.JPG" }, History.LoadFromFile().ToArray());

				// A save that fails keeps the saved history.
				h = History.LoadFromFile();
				// A Hashtable entry makes SaveToFile return false, and the file on disk must still
				// hold the two names saved before.
				h.Add(new Hashtable());
				Assert.False(h.SaveToFile());
				Assert.Equal(new object[] { "IMG_0001.JPG", "IMG_0002.JPG" }, History.LoadFromFile().ToArray());
			}
		}

		[Fact]
		public void RotationKeepsTheOriginalWhenAskedAndLeavesUprightPicturesAlone()
		{
			using (Session s = new Session())
			{
				// Jpeg(8) needs turning and Jpeg(1) is already upright; only the first gets an _R
				// copy, and with DeleteAfterRotate off its original stays.
				s.AddFile("IMG_0001.JPG", Session.Jpeg(8));
				s.AddFile("IMG_0002.JPG", Session.Jpeg(1));
				s.WriteSettings(delegate(Settings set) { set.DeleteAfterRotate = false; });
				s.Start();
				s.Click("btnConnect");
				s.Click("btnTransfer");

				Assert.Equal(new string[] { "IMG_0001.JPG", "IMG_0001_R.JPG", "IMG_0002.JPG" }, s.DestFiles());
				using (Image rotated = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(s.Dest, "IMG_0001_R.JPG")))))
					Assert.Equal(new Size(16, 32), rotated.Size);
			}
		}

		[Fact]
		public void CancelStopsBetweenItems()
		{
			using (Session s = new Session())
			{
				// The loop builds IMG_0001.JPG to IMG_0004.JPG.
				for (int i = 1; i <= 4; i++)
					s.AddFile("IMG_000" + i + ".JPG", Session.Jpeg(0));
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				s.Get<Label>("lblTransferStatus").TextChanged += delegate
				{
					// Cancel is pressed as image 2 starts; that image still completes, and the
					// transfer stops before image 3, which leaves two files.
					if (s.Text("lblTransferStatus") == "Transfering image 2 of 4.")
						s.Get<Button>("btnCancel").PerformClick();
				};
				s.Click("btnTransfer");

				Assert.Equal("Canceled.", s.Text("lblTransferStatus"));
				Assert.Equal(new string[] { "IMG_0001.JPG", "IMG_0002.JPG" }, s.DestFiles());
			}
		}

		[Fact]
		public void AfterTransfer_ConnectsTransfersDeletesAndClosesByItself()
		{
			using (Session s = new Session())
			{
				s.AddFile("IMG_0001.JPG", Session.Jpeg(0));
				s.WriteSettings(delegate(Settings set) { set.AutoConnect = true; set.AutoTransfer = true; set.DeleteImages = true; set.AutoClose = true; });
				s.Answers.Enqueue("Yes");
				// Start is not used, because it waits for the camera list while this window
				// connects, transfers, deletes and closes by itself; the wait ends only when the
				// form is disposed.
				s.Form = new MainForm();
				s.Form.Show();
				Session.WaitFor(() => s.Form.IsDisposed);

				Assert.Equal(new string[] { "Do you really want to delete all images?" }, s.Boxes);
				Assert.Equal(new string[] { "IMG_0001.JPG" }, s.DestFiles());
				Assert.Empty(s.CardFiles());
			}
		}

		[Fact]
		public void NoDeletesNothing()
		{
			using (Session s = new Session())
			{
				s.AddFile("IMG_0001.JPG", Session.Jpeg(0));
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				s.Answers.Enqueue("No");
				s.Click("btnDeleteAll");

				Assert.Equal(new string[] { "Do you really want to delete all images?" }, s.Boxes);
				Assert.Equal(new string[] { "IMG_0001.JPG" }, s.CardFiles());
				Assert.True(s.Get<Button>("btnTransfer").Enabled);
			}
		}

		[Fact]
		public void CardWithoutDcimEndsInErrorAndLeavesTheWindowUsable_EmptyCardShowsNoImages()
		{
			using (Session s = new Session())
			{
				// The parent of Images is DCIM. Without it the transfer fails, with the message
				// shown in the status bar and in lstDebug and no message box.
				Directory.Delete(Path.GetDirectoryName(s.Images), true);
				s.WriteSettings(null);
				s.Start();
				s.Click("btnConnect");
				s.Click("btnTransfer");
				Assert.Equal("Error.", s.Text("lblTransferStatus"));
				Assert.StartsWith("No memory card or no folder!", s.Status);
				Assert.Contains(s.Status, s.Form.lstDebug.Items.Cast<object>());
				Assert.Empty(s.Boxes);

				// Delete All only asks and shows no other box, and both buttons stay enabled, so
				// the window remains usable after the error.
				s.Answers.Enqueue("Yes");
				s.Click("btnDeleteAll");
				Assert.True(s.Get<Button>("btnTransfer").Enabled && s.Get<Button>("btnDeleteAll").Enabled);

				Directory.CreateDirectory(s.Images);
				s.Click("btnTransfer");
				// The earlier confirmation is still in Boxes, followed by "No images!" from the
				// now empty folder.
				Assert.Equal(new string[] { "Do you really want to delete all images?", "No images!" }, s.Boxes);
				Assert.Equal("Transfered 0 images.", s.Text("lblTransferStatus"));
				s.Click("btnClose");
				Assert.True(s.Form.IsDisposed);
			}
		}

		[Fact]
		public void NoCameraGivesNoneAndRefreshFindsItLater()
		{
			using (Session s = new Session())
			{
				// With the card folder removed before Start, no camera is found; recreating it and
				// pressing Refresh finds it again.
				Directory.Delete(s.Card, true);
				s.WriteSettings(null);
				s.Start();
				Assert.Equal("(None)", s.Get<ComboBox>("cmxConnectCamera").Items[0]);
				Assert.Equal("Refresh", s.Text("btnConnect"));

				Directory.CreateDirectory(s.Card);
				s.Click("btnConnect");
				Assert.Equal("EOS", s.Get<ComboBox>("cmxConnectCamera").Items[0]);
				Assert.Equal("Connect", s.Text("btnConnect"));
				s.Click("btnConnect");
				Assert.Equal("Connected to EOS.", s.Status);
			}
		}

		[Fact]
		public void BrokenSettingsAndHistoryGiveTheDefaults()
		{
			using (Session s = new Session())
			{
				// Session deletes only the files, so the folder is created here before the broken
				// XML is written, and no WriteSettings follows.
				Directory.CreateDirectory(Path.GetDirectoryName(Session.ConfigFile("Settings.xml")));
				File.WriteAllText(Session.ConfigFile("Settings.xml"), "<Settings><AutoConnect>maybe");
				File.WriteAllText(Session.ConfigFile("History.xml"), "not xml");
				s.Start();

				// Each value is compared with a default: the panel is open, the destination
				// matches a new Settings, AutoConnect is off, Rotate is on, and the history is
				// empty.
				Assert.Equal("<<", s.Text("btnSettings"));
				Assert.Equal(new Settings().Destination, s.Text("txtDestination"));
				Assert.False(s.Get<CheckBox>("chkConnectAuto").Checked);
				Assert.True(s.Get<CheckBox>("chkRotate").Checked);
				Assert.Empty(History.LoadFromFile());
			}
		}
	}
}
