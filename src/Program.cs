/*
 * Runs all modules until a line is read from standard input.
 */
namespace DriverLayer
{
	internal class Program
	{
		public static void Main ()
		{
			ModuleManager.Start ();
			System.Console.ReadLine ();
			ModuleManager.Stop ();
		}
	}
}
