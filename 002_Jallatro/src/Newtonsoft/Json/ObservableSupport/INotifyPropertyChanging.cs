/*
 * Contract for objects that expose a PropertyChanging event of PropertyChangingEventHandler.
 */
namespace Newtonsoft.Json.ObservableSupport
{
	public interface INotifyPropertyChanging
	{
		event PropertyChangingEventHandler PropertyChanging;
	}
}
