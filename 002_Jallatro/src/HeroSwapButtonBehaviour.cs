/*
 * Drives the HUD button for one swappable hero, showing its health bar, spell bar, icon and
 * active-ability button. Assigning hero moves the event subscriptions from the old hero to the new
 * one, so damage, healing and stat changes each trigger Refresh. Refresh copies the stats into the
 * bars and decides whether the hero button is interactable and the ability button visible. The
 * allow flags set from outside also refresh. The two inherited hotkeys map to the hero button and
 * the ability button.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;

public class HeroSwapButtonBehaviour : HotKeyButtonBehaviour
{
  public HealthBarBehaviour	healthBar = null;
  public HealthBarBehaviour	magicBar = null;
  public Button	heroButton;
  public Image	heroIcon;
  public GameObject	abilityButtonContainer = null;
  public Image	abilityIcon;

  private GameObject	m_hero = null;
  private bool	m_allowInteractibility = true;
  private bool	m_allowInput = true;
  private bool	m_allowAbility = true;

  public GameObject hero
  {
    get { return m_hero; }
    set
    {
      // Assigning the same hero does nothing. RemoveListeners must run before m_hero changes, or
      // the old hero's events would stay subscribed.
      if (m_hero != value)
      {
	RemoveListeners();
        m_hero = value;

        // Assigning null leaves the icons and bars showing the previous hero, because no Refresh
        // runs.
        if (m_hero != null)
        {
          UnitStats unitStats = m_hero.GetItemStats() as UnitStats;

          if (unitStats && unitStats.model != null)
            heroIcon.sprite = SpriteHelper.instance.GetItemIcon(unitStats.model);

          // set ability icon
          PlayMakerFSM playMakerFSM = m_hero.GetPlayMakerFSM(PlayMakerFsmName.ACTIVE_ABILITY);

          if (playMakerFSM != null)
          {
            FsmTexture fsmTexture = playMakerFSM.FsmVariables.GetFsmTexture(PlayMakerVariable.JOYSTICK_ICON);
            Texture2D texture2D = fsmTexture.Value as Texture2D;
            if (texture2D != null)
              abilityIcon.sprite = Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), Vector2.zero);
          }

	  AddListeners();
          Refresh();
        }
      }
    }
  }

  public bool allowInteractibility
  {
    set
    {
      m_allowInteractibility = value;
      Refresh();
    }
  }

  public bool allowInput
  {
    set
    {
      m_allowInput = value;
      // Disabling the Button stops pointer clicks, while the click methods check m_allowInput
      // themselves for the hotkey path.
      if (heroButton != null)
        heroButton.enabled = value;
      Refresh();
    }
  }

  public bool allowAbility
  {
    set
    {
      m_allowAbility = value;
      Refresh();
    }
  }
  public bool	usePurpleHealthBar
  {
    set
    {
      healthBar.usePurpleHealthBar = value;
    }
  }
  
  public int currentHealth
  {
    // These getters return 0 when a bar is missing. Without a health bar, the currentHealth > 0
    // checks in Refresh fail, and the hero button stays non-interactable.
    get { return healthBar != null ? healthBar.currentValue : 0; }
    set
    {
      if (healthBar != null)
        healthBar.currentValue = value;
    }
  }

  public int maxHealth
  {
    get { return healthBar != null ? healthBar.maxValue : 0; }
    set
    {
      if (healthBar != null)
        healthBar.maxValue = value;
    }
  }

  public int tweenHealth
  {
    get { return healthBar != null ? healthBar.tweenValue : 0; }
    set
    {
      if (healthBar != null)
        healthBar.tweenValue = value;
    }
  }

  public int currentSpellPoints
  {
    get { return magicBar != null ? magicBar.currentValue : 0; }
    set
    {
      if (magicBar != null)
        magicBar.currentValue = value;
    }
  }

  public int maxSpellPoints
  {
    get { return magicBar != null ? magicBar.maxValue : 0; }
    set
    {
      if (magicBar != null)
        magicBar.maxValue = value;
    }
  }

  public int tweenSpellPoints
  {
    get { return magicBar != null ? magicBar.tweenValue : 0; }
    set
    {
      if (magicBar != null)
        magicBar.tweenValue = value;
    }
  }

  void OnDestroy()
  {
    RemoveListeners();
  }

  private void AddListeners()
  {
    if (m_hero != null)
    {
      DestroyableObject destroyableObject = m_hero.GetComponent<DestroyableObject>();

      if (destroyableObject != null)
      {
        destroyableObject.DestroyableAttackedCallback += OnDestroyableAttacked;
        destroyableObject.DestroyableHealedCallback += OnDestroyableHealed;
      }

      UnitStats unitStats = hero.GetComponent<UnitStats>();

      if (unitStats != null)
        unitStats.UnitStatsChangedCallback += OnStatsChanged;
    }
  }

  private void RemoveListeners()
  {
    if (m_hero != null)
    {
      DestroyableObject destroyableObject = m_hero.GetComponent<DestroyableObject>();

      if (destroyableObject != null)
      {
        destroyableObject.DestroyableAttackedCallback -= OnDestroyableAttacked;
        destroyableObject.DestroyableHealedCallback -= OnDestroyableHealed;
      }

      UnitStats unitStats = hero.GetComponent<UnitStats>();

      if (unitStats != null)
        unitStats.UnitStatsChangedCallback -= OnStatsChanged;
    }
  }

  private void OnDestroyableAttacked()
  {
    Refresh();
  }

  private void OnDestroyableHealed()
  {
    Refresh();
  }

  private void OnStatsChanged(UnitStats unitStats)
  {
    Refresh();
  }

  private void Refresh()
  {
    if (m_hero == null)
      return;

    UnitStats unitStats = m_hero.GetComponent<UnitStats>();

    if (unitStats != null)
    {
      // The casts truncate, so a stat of 99.7 becomes 99. Only the max and tween values are
      // written, and the checks below read currentHealth back from the bar.
      maxHealth = (int)unitStats.MaxHitPoints;
      tweenHealth = (int)unitStats.HitPoints;
      maxSpellPoints = unitStats.MaxSpellPoints;
      tweenSpellPoints = unitStats.SpellPoints;

      heroButton.interactable = m_allowInteractibility && currentHealth > 0;
      // The purple bar marks the hero that is currently swapped in, as long as it is alive.
      usePurpleHealthBar = SwapHero.instance.currentHero == m_hero && currentHealth > 0;
      // The ability button is hidden first and shown only when every condition passes. With a cost
      // of 30 and 25 spell points, it stays hidden.
      abilityButtonContainer.SetActive(false);

      if (m_allowAbility && m_allowInput && !unitStats.isExecutingActiveAbility && currentHealth > 0)
      {
        PlayMakerFSM playMakerFSM = m_hero.GetPlayMakerFSM(PlayMakerFsmName.ACTIVE_ABILITY);

        if (playMakerFSM != null)
        {
          int cost = playMakerFSM.Fsm.Variables.GetFsmInt(PlayMakerVariable.SPELL_POINT_COST).Value;
          int spellPoints = unitStats.SpellPoints;

          abilityButtonContainer.SetActive(spellPoints >= cost);
        }
      }
    }
  }

  public void ClickHeroButton()
  {
    if (!m_allowInput)
      return;

    // This does not check heroButton.interactable, and only the hotkey path below does.
    if (SwapHero.instance != null)
      SwapHero.instance.SwapInHero(m_hero);
  }

  public void ClickAbilityButton()
  {
    if (!m_allowInput)
      return;

    PlayMakerFSM playMakerFSM = m_hero.GetPlayMakerFSM(PlayMakerFsmName.ACTIVE_ABILITY);

    if (playMakerFSM != null)
    {
      // start the ability tracker
      ActiveAbilityTracker activeAbilityTracker = m_hero.GetOrCreateComponent<ActiveAbilityTracker>();
      if (activeAbilityTracker != null)
        activeAbilityTracker.StartTracker(playMakerFSM);

      // send the global event to start the ability
      PlayMakerUtil.SendGlobalEvent("HERO_ABILITY_BUTTON_CLICKED");

      Refresh();
    }
  }

  public override void OnHotKeyOnePressed()
  {
    // This follows the same interactable state as the on-screen button, so a dead hero or
    // disallowed interaction blocks the hotkey.
    if (heroButton.interactable)
      ClickHeroButton();
  }

  public override void OnHotKeyTwoPressed()
  {
    // activeInHierarchy is also false when a parent is inactive, so the hotkey only works while
    // the ability button can actually be seen.
    if (abilityButtonContainer.activeInHierarchy)
      ClickAbilityButton();
  }
}
