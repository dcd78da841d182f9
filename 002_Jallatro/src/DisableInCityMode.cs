using UnityEngine;
using System.Collections;

public class DisableInCityMode : MonoBehaviour, IObjectPoolable
{
    public IEnumerator ObjectPoolAwake()
    {

        gameObject.SetActive(true);

        bool isCity = GameHelper.GetGameManagerComponent<UserCitySceneController>() != null;

        if (isCity)
        {
            gameObject.SetActive(false);
        }

        yield return new WaitForEndOfFrame();
    }
}
