// Stand-in for Unity's UI graphics (UnityEngine.UI Graphic, Text, Image, Mask, Shadow, Outline;
// UnityEngine Canvas, CanvasGroup, TextGenerator): plain state, nothing is drawn.
// Serialized state uses Unity's field names (m_Color, m_Text, m_Sprite, ...) so views and Instantiate copy it.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        float m_CrossFadeAlpha = 1f;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // No tween here: the fade lands on its end value at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { m_CrossFadeAlpha = alpha; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] int m_MaxSize = 40;
        TextGenerator m_Generator;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }

        // Every character counts as visible (no font layout here).
        public TextGenerator cachedTextGenerator
        {
            get { (m_Generator ??= new TextGenerator()).m_Visible = m_Text.Length; return m_Generator; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Mask : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public class Outline : Shadow { }
}

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// The body is empty in this stub. In Unity this forces a layout and mesh rebuild of all
        /// canvases.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public sealed class TextGenerator
    {
        internal int m_Visible;
        public int characterCountVisible => m_Visible;
    }
}
