/*
 * Stores user preferences as XML in the per-user application data folder, with the field
 * initializers as defaults. SaveToFile creates the folder if needed, serializes the instance's
 * public fields and returns whether that worked. LoadFromFile returns the stored settings, or a
 * fresh default instance when the file is missing or cannot be deserialized.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace LorreNix.GC
{
	public class Settings
	{
		static string sFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GetCanon\\Settings.xml");
		public bool SaveToFile()
		{
			// save it
			if (!Directory.Exists(Path.GetDirectoryName(Settings.sFileName))) {
				Directory.CreateDirectory(Path.GetDirectoryName(Settings.sFileName));
			}
			// The file opens before the try, so a failure to open it throws to the caller instead
			// of returning false.
			TextWriter writer = new StreamWriter(Settings.sFileName);
			XmlSerializer xmlser = new XmlSerializer(typeof(Settings));
			try {
				xmlser.Serialize(writer,this);
				return true;
			}
			catch {}
			finally
			{
				writer.Close();
			}
			return false;
		}
		public static Settings LoadFromFile()
		{
			Settings s = new Settings();
			if (File.Exists(Settings.sFileName))
			{
				TextReader reader = new StreamReader(Settings.sFileName);
				XmlSerializer xmlser = new XmlSerializer(typeof(Settings));
				try
				{
					// If deserialization fails, s keeps the default instance created above.
					s = (Settings)xmlser.Deserialize(reader);
				}
				catch
				{
				}
				finally
				{
					reader.Close();
				}
				
			}
			return s;
		}
		public bool AutoConnect = false;
		public bool AutoTransfer = false;
		public string Destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "GetCanon");
		public bool CreateImagesDateSubfolders = false;
		public bool TransferOnlyNew = false;
		public bool ShowFolder = true;
		public bool AutoClose = false;
		public bool AutoRotate = true;
		public bool DeleteAfterRotate = true;
		public bool DeleteImages = false;
		public bool ShowSettingsOnStart = true;
	}
}
