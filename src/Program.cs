using System;
using System.Windows.Forms;


namespace NorneRo
{
	static class Program
	{
		[MTAThread]
		static void Main()
		{
			// Runs the message loop until the NorneRo form closes.
			Application.Run(new NorneRo());
		}
	}
}
