/*
 * Starts the layers with the log first and stops them in reverse order, so the log closes last.
 */
namespace DriverLayer
{
	class ModuleManager
	{

		public static void Start()
		{
			Log.Start ();
			FlashInterface.Start();
			BitbrickEnumeration.Start ();
			BitbrickInterface.Start();
		}

		public static void Stop()
		{
			BitbrickInterface.Stop();
			BitbrickEnumeration.Stop();
			FlashInterface.Stop();
			Log.Stop ();
		}
	}
}
