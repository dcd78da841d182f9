/*
 * Shows an item's rank as a row of star widgets in a grid. Each RankStarBehaviour switches its
 * empty, fill and preview images from two flags. RankStarsBehaviour instantiates stars from a
 * prefab as maxRank grows, keeps them in m_stars and never destroys them, hiding any stars past
 * maxRank. Every rank-related setter calls Refresh, so Initialize rebuilds the display several
 * times.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Models;
using Jallatro.Utils;

public class RankStarBehaviour : MonoBehaviour
{
    public Image empty;
    public Image fill;
    public Image preview;

    private bool m_isFilled;
    private bool m_isPreview;

    public bool isFilled
    {
        get
        {
            return m_isFilled;
        }
        set
        {
            m_isFilled = value;
            Refresh();
        }
    }

    public bool isPreview
    {
        get
        {
            return m_isPreview;
        }
        set
        {
            m_isPreview = value;
            Refresh();
        }
    }

    /// <summary>
    /// Applies the initial flags in case no setter ran before the star became active.
    /// </summary>
    protected void Start()
    {
        Refresh();
    }

    /// <summary>
    /// The preview image is independent of the fill here. RankStarsBehaviour keeps the two mutually
    /// exclusive.
    /// </summary>
    protected void Refresh()
    {
        if (empty)
        {
            empty.gameObject.SetActive(!m_isFilled);
        }

        if (fill)
        {
            fill.gameObject.SetActive(m_isFilled);
        }

        if (preview)
        {
            preview.gameObject.SetActive(m_isPreview);
        }
    }
}

public class RankStarsBehaviour : MonoBehaviour
{
    public Text levelLabel;
    public Text promotionLabel;
    public GridLayoutGroup grid;
    public GameObject starPrefab;

    private ExperientialItemModel m_model;

    protected int m_currentLevel;
    protected int m_currentRank;
    protected int m_maxRank;
    protected int m_promotion;
    protected int m_previewRank;

    /// <summary>
    /// Grows to the largest maxRank seen and never shrinks.
    /// </summary>
    protected List<RankStarBehaviour> m_stars = new List<RankStarBehaviour>();

    public int currentLevel
    {
        get
        {
            return m_currentLevel;
        }
        set
        {
            m_currentLevel = value;
            if (levelLabel)
            {
                levelLabel.text = m_currentLevel.ToString();
            }
        }
    }

    public int currentRank
    {
        get
        {
            return m_currentRank;
        }
        set
        {
            m_currentRank = value;
            Refresh();
        }
    }

    public int maxRank
    {
        get
        {
            return m_maxRank;
        }
        set
        {
            m_maxRank = value;
            Refresh();
        }
    }

    public int promotion
    {
        get
        {
            return m_promotion;
        }
        set
        {
            m_promotion = value;
            // The label text changes here, but its visibility changes only in Refresh.
            if (promotionLabel != null)
            {
                promotionLabel.text = "+" + m_promotion;
            }

            Refresh();
        }
    }

    public int previewRank
    {
        get
        {
            return m_previewRank;
        }
        set
        {
            m_previewRank = value;
            Refresh();
        }
    }

    /// <summary>
    /// Nothing changes, including the promotion label, unless both grid and starPrefab are
    /// assigned.
    /// </summary>
    public void Refresh()
    {
        if (grid && starPrefab)
        {
            if (m_maxRank > m_stars.Count)
            {
                int diff = m_maxRank - m_stars.Count;
                for (int i = 0; i < diff; i++)
                {
                    GameObject starObject = UIUtil.AddChild(grid.gameObject, starPrefab, false);
                    RankStarBehaviour star = GameObjectUtil.GetComponent<RankStarBehaviour>(starObject, false);

                    if (star)
                    {
                        if (star.empty)
                        {
                            RectTransform starEmptyRectTransform = star.empty.GetComponent<RectTransform>();
                            // Each star image is sized to the grid cell so that it fills its slot.
                            starEmptyRectTransform.sizeDelta = grid.cellSize;
                        }

                        if (star.fill)
                        {
                            RectTransform starFillRectTransform = star.fill.GetComponent<RectTransform>();
                            starFillRectTransform.sizeDelta = grid.cellSize;
                        }

                        if (star.preview)
                        {
                            RectTransform starPreviewRectTransform = star.preview.GetComponent<RectTransform>();
                            starPreviewRectTransform.sizeDelta = grid.cellSize;
                        }

                        // Only instances carrying RankStarBehaviour are tracked and counted toward
                        // maxRank.
                        m_stars.Add(star);
                    }
                }
            }

            for (int i = 0; i < m_stars.Count; i++)
            {
                RankStarBehaviour star = m_stars[i];
                // Stars are numbered from 1. For example, maxRank 5, currentRank 2 and previewRank
                // 4 show stars 1-2 filled, 3-4 as preview and 5 empty.
                int starIndex = (i + 1);
                bool showStar = starIndex <= m_maxRank;

                if (showStar)
                {
                    star.isFilled = starIndex <= m_currentRank;
                    // isFilled was just assigned, so the preview shows only on unfilled stars up
                    // to previewRank.
                    star.isPreview = !star.isFilled && (starIndex <= m_previewRank);
                }

                // Stars beyond maxRank are hidden but keep their previous flags.
                star.gameObject.SetActive(showStar);
            }

            if (promotionLabel != null)
            {
                promotionLabel.gameObject.SetActive(promotion > 0);
            }
        }
    }

    /// <summary>
    /// A rank of zero with hideIfRankZero false leaves currentRank at its earlier value and does
    /// not change the object's active state.
    /// </summary>
    public void Initialize(ExperientialItemModel model, bool hideIfRankZero = true)
    {
        if (model != null)
        {
            currentLevel = model.level;
            maxRank = ExperientialItemUtil.GetMaxRank(model);
            promotion = model.promotion;

            if (model.rank > 0)
            {
                this.gameObject.SetActive(true);
                currentRank = model.rank;
            }
            else if (hideIfRankZero)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
