/*
 * Builds school icons at runtime, one new Image GameObject per school under a grid. Images are
 * tracked by school name so duplicates are skipped and removal can find them. Populate calls Clear
 * and then AddSchools.
 */
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SchoolIconPanel : MonoBehaviour
{
    public GridLayoutGroup grid;

    Dictionary<string, Image> m_schoolImages = new Dictionary<string, Image>();


    public void AddSchool(string school)
    {
        // Nothing is added when grid is unset or the school is already tracked.
        if (grid && !m_schoolImages.ContainsKey(school))
        {
            GameObject imageGO = new GameObject();
            Image image = imageGO.AddComponent<Image>();
            image.sprite = SpriteHelper.instance.GetSchoolIcon(school);

            // The object is parented only when an icon sprite exists, but it is still tracked so
            // RemoveSchool and Clear destroy it.
            if (image.sprite)
            {
                UIUtil.AttachChild(grid.gameObject, imageGO, false);
            }

            m_schoolImages.Add(school, image);
        }
    }

    public void AddSchools(string[] schools)
    {
        if (schools != null)
        {
            foreach (string school in schools)
            {
                AddSchool(school);
            }
        }
    }

    public void RemoveSchool(string school)
    {
        Image image = null;
        if (m_schoolImages.TryGetValue(school, out image))
        {
            // The entry is removed from the dictionary even when its image has already been
            // destroyed.
            m_schoolImages.Remove(school);
            if (image)
            {
                UnityEngine.Object.Destroy(image.gameObject);
            }
        }
    }

    public void RemoveSchools(string[] schools)
    {
        if (schools != null)
        {
            foreach (string school in schools)
            {
                RemoveSchool(school);
            }
        }
    }

    public void Clear()
    {
        foreach (Image image in m_schoolImages.Values)
        {
            if (image)
            {
                UnityEngine.Object.Destroy(image.gameObject);
            }
        }
        m_schoolImages.Clear();

        if (grid)
        {
            // Also destroys grid children that this panel did not create.
            GameObjectUtil.DestroyChildren(grid.gameObject);
        }
    }

    public void Populate(string[] schools)
    {
        Clear();

        AddSchools(schools);
    }
}
