/*
 * Starts the program: runs the main window on a single-threaded apartment, as Windows Forms needs.
 */
using System;
using System.Windows.Forms;

namespace HeightMapTweak
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
