using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorreNix.GC.Tests
{
	/// <summary>
	/// A card folder for the camera stand-in and a destination, both in a temporary folder, and
	/// the real MainForm driven through its controls. Message boxes are answered as a user does:
	/// a timer finds the open box and clicks the next button of Answers, or its first button when
	/// none is left, and keeps the box's text in Boxes.
	/// </summary>
	public class Session : IDisposable
	{
		public string Root, Card, Images, Dest;
		public MainForm Form;
		public Queue<string> Answers = new Queue<string>();
		public List<string> Boxes = new List<string>();
		System.Windows.Forms.Timer boxTimer = new System.Windows.Forms.Timer();

		public static string ConfigFile(string name)
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GetCanon"), name);
		}

		public Session()
		{
			Root = Path.Combine(Path.GetTempPath(), "gc-" + Guid.NewGuid().ToString("N"));
			Card = Path.Combine(Root, "EOS");
			Images = Path.Combine(Card, "DCIM/100CANON");
			Dest = Path.Combine(Root, "dest");
			Directory.CreateDirectory(Images);
			Environment.SetEnvironmentVariable("CDSDK_CAMERA", Card);
			File.Delete(ConfigFile("Settings.xml"));
			File.Delete(ConfigFile("History.xml"));
			Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(MainForm).Assembly.Location));
			boxTimer.Interval = 50;
			boxTimer.Tick += AnswerBox;
			boxTimer.Start();
		}

		void AnswerBox(object sender, EventArgs e)
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f.GetType().Name != "MessageBoxForm")
					continue;
				string answer = Answers.Count > 0 ? Answers.Dequeue() : null;
				foreach (Control c in f.Controls)
				{
					if (c is Button && (answer == null || c.Text == answer))
					{
						Boxes.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
						((Button)c).PerformClick();
						return;
					}
				}
			}
		}

		/// <summary>Writes Settings.xml through the program's Settings, with the destination here.</summary>
		public void WriteSettings(Action<Settings> change)
		{
			Settings s = new Settings();
			s.Destination = Dest;
			s.ShowFolder = false;
			s.DeleteImages = false;
			if (change != null)
				change(s);
			s.SaveToFile();
		}

		public string AddFile(string name, byte[] data)
		{
			string path = Path.Combine(Images, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>A 32x16 JPEG; with an orientation, an EXIF block that holds it.</summary>
		public static byte[] Jpeg(int orientation)
		{
			MemoryStream ms = new MemoryStream();
			using (Bitmap b = new Bitmap(32, 16))
				b.Save(ms, ImageFormat.Jpeg);
			byte[] jpg = ms.ToArray();
			if (orientation == 0)
				return jpg;
			byte[] app1 = {
				0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
				(byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0,
				0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
			byte[] result = new byte[jpg.Length + app1.Length];
			Array.Copy(jpg, 0, result, 0, 2);
			Array.Copy(app1, 0, result, 2, app1.Length);
			Array.Copy(jpg, 2, result, 2 + app1.Length, jpg.Length - 2);
			return result;
		}

		/// <summary>Shows the main window and waits for its first activation to list the cameras.</summary>
		public MainForm Start()
		{
			Form = new MainForm();
			Form.Show();
			WaitFor(() => Get<ComboBox>("cmxConnectCamera").Items.Count > 0 && Get<Button>("btnConnect").Text != "Please wait...");
			return Form;
		}

		public T Get<T>(string name) where T : Control
		{
			return (T)Form.Controls.Find(name, true)[0];
		}

		public void Click(string name)
		{
			Get<Button>(name).PerformClick();
			Application.DoEvents();
		}

		public string Text(string name)
		{
			return Get<Control>(name).Text;
		}

		public string Status
		{
			get { return Get<StatusBar>("statusBar").Panels[0].Text; }
		}

		public static void WaitFor(Func<bool> condition)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!condition())
			{
				if (sw.ElapsedMilliseconds > 20000)
					throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>Raises a protected event method of a control, as a click or key press does.</summary>
		public static void Raise(Control c, string method, EventArgs e)
		{
			c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { e.GetType() }, null).Invoke(c, new object[] { e });
			Application.DoEvents();
		}

		public string[] DestFiles()
		{
			if (!Directory.Exists(Dest))
				return new string[0];
			string[] files = Directory.GetFiles(Dest, "*", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++)
				files[i] = files[i].Substring(Dest.Length + 1);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		public string[] CardFiles()
		{
			string[] files = Directory.Exists(Images) ? Directory.GetFiles(Images) : new string[0];
			for (int i = 0; i < files.Length; i++)
				files[i] = Path.GetFileName(files[i]);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		public void Dispose()
		{
			boxTimer.Stop();
			if (Form != null && !Form.IsDisposed)
				Form.Dispose();
			Application.DoEvents();
			if (Directory.Exists(Root))
			{
				foreach (string f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
					File.SetAttributes(f, FileAttributes.Normal);
				Directory.Delete(Root, true);
			}
		}
	}
}
