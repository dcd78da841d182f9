/*
 * Contract with a setter for each keyed collection, taking a string key and an IEnumerable, plus a
 * parameterless PostInitFromJSON hook.
 */
namespace Jallatro.Serialization
{
	public interface IInitializableFromJSON
	{
		void InitializeCollectionFromJSON(string key, System.Collections.IEnumerable value);
		void PostInitFromJSON();
	}
}
