/*
 * Entry point that runs MainForm's message loop on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;
namespace LorreNix.GC
{
	public class StartUp
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
