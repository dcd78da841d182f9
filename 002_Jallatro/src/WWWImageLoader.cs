/*
 * Downloads a fixed banner image when the scene starts and shows it on the Image on the same
 * object. The image stays hidden until a texture has loaded; a download error is logged instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class WWWImageLoader : MonoBehaviour
{
    Image m_image;

    /// <summary>
    /// Hidden here so nothing is drawn until Start assigns a sprite.
    /// </summary>
    void Awake()
    {
        m_image = GetComponent<Image>();
        m_image.enabled = false;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // Start a download of the given URL
        WWW www = new WWW("https://assets.example/static/TutorialTrialBanner.png");

        // Wait for download to complete
        yield return www;

        while (!www.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        Texture2D tex = null;
        // On error, only the URL is logged and the image stays disabled.
        if (!string.IsNullOrEmpty(www.error))
        {
            string errMessage = "Error downloading image: " + www.url;
            Debug.LogError(errMessage);
        }
        else if ((tex = www.texture) != null)
        {
            Sprite needleSprite = new Sprite();
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            needleSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            m_image.sprite = needleSprite;
            m_image.enabled = true;
        }
        www.Dispose();
        
    }
}
