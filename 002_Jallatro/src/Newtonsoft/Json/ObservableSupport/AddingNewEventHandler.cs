/*
 * Event handler signature that pairs a sender with AddingNewEventArgs.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
