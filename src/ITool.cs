/*
 * A tool adds Connect and Disconnect to attach to and detach from the image view.
 */
namespace HeightMapTweak
{
	interface ITool : IInputEventSubscriber
	{
		void Connect();
		void Disconnect();
	}
}
