/*
 * Declares MockCityLoader as a MonoBehaviourSingleton with no members or behaviour of its own.
 */
using UnityEngine;
using Jallatro.Utils;

public class MockCityLoader : MonoBehaviourSingleton<MockCityLoader>
{
}
