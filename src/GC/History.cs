/*
 * Keeps a list that is stored as XML in the user's application-data folder. SaveToFile serializes
 * the whole list and reports success as a bool. The static LoadFromFile returns the deserialized
 * list, or an empty one when the file is absent or cannot be parsed.
 */
using System;
using System.Collections;

using System.IO;
using System.Xml.Serialization;

namespace LorreNix.GC
{
	public class History : ArrayList
	{
		/// <summary>
		/// Resolved once, when the class is first used.
		/// </summary>
		private static string sFileName = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			@"GetCanon\History.xml");

		public History()
		{
		}

		public bool SaveToFile() {

			// Create a directory if it doesn't exist
			if(!Directory.Exists(Path.GetDirectoryName(sFileName)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(sFileName));
			}

			// Serialized in memory first, so a failure leaves the saved history as it was.
			MemoryStream stream = new MemoryStream();
			TextWriter writer = new StreamWriter(stream);
			XmlSerializer xs = new XmlSerializer(typeof(History));

			try 
			{
				xs.Serialize(writer, this);
				writer.Flush();
				// FileMode.Create truncates any existing file, but the file is only opened after
				// serialization has succeeded.
				FileStream file = new FileStream(sFileName, FileMode.Create);
				stream.WriteTo(file);
				file.Close();
				return true;
			}
			catch 
			{
			}
			finally 
			{
				writer.Close();
			}

			// Reached only when the catch above swallowed an exception.
			return false;
		}

		public static History LoadFromFile() 
		{

			History cHistory = new History();

			if (File.Exists(sFileName)) 
			{
				TextReader reader = new StreamReader(sFileName);
				XmlSerializer xs = new XmlSerializer(typeof(History));
			
				try {
					// If deserialization throws, cHistory stays the new, empty instance.
					cHistory = (History)xs.Deserialize(reader);
				}
				catch { 
				}
				finally {
					reader.Close();
				}

			}

			return cHistory;

		}
	}
}
