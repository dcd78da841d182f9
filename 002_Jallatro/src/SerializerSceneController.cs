/*
 * On export, logs a JSON dump of every GameBehaviour on the first child of the scene object
 * AddChildObjectToSerialize. Reference loops are skipped, and a component that fails logs only its
 * error message, so the rest still export.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class SerializerSceneController : BaseSceneController
{
    public override void Start()
    {
        base.Start();
    }

    void Update()
    {
    }

    public void OnExportButtonClick()
    {
        // GameObject.Find returns null when the container is absent or inactive.
        GameObject container = GameObject.Find("AddChildObjectToSerialize");
        Transform child = container.transform.childCount > 0 ? container.transform.GetChild(0) : null;

        if (child)
        {
            GameObject childObject = child.gameObject;
            GameBehaviour[] behaviours = childObject.GetComponents<GameBehaviour>();
            foreach (GameBehaviour behaviour in behaviours)
            {
                try
                {
                    Debug.Log(JsonConvert.SerializeObject(behaviour, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.Message);
                }
            }
        }
    }
}
