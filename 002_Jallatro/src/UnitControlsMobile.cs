/*
 * Mobile hero controls. It creates the touch and joystick input objects and maps input to actions:
 * joystick movement to relative locomotion, short fast swipes to rolls, and taps made while the
 * joystick is idle to attacks on the closest target. It also tracks a long-tap flag when the hero
 * has an active ability FSM. Every handled input resets the idle timer inherited from
 * UnitControls. Event handlers are subscribed in Start only when a joystick was created, and all
 * are removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Utils;

public class UnitControlsMobile : UnitControls
{
    private UltraJoystick m_joystick;
    private Vector2 m_joystickValue = Vector2.zero;

    private void Awake()
    {
        // The touch input object is created in Awake, so it exists before Start creates the
        // joystick.
        UltraAssetManager.Instantiate("input/UltraTouch");
    }

    // Use this for initialization
    void Start()
    {
        m_joystick = UltraAssetManager.Instantiate("input/UltraJoystick").GetComponent<UltraJoystick>();
        // If the joystick component is missing, no events are subscribed, and only the keyboard
        // and mouse checks in Update remain active.
        if (m_joystick != null)
        {
            EasyJoystick.On_JoystickMoveEnd += On_JoystickMoveEnd;
            EasyJoystick.On_JoystickMove += On_JoystickMove;
            EasyTouch.On_SwipeEnd += On_SwipeEnd;
            EasyTouch.On_LongTapStart += On_LongTapStart;
            EasyTouch.On_TouchUp += On_TouchUp;
        }
    }

    public override void Update()
    {
        base.Update();

        if (Input.GetKeyUp(KeyCode.N))
        {
            AttachNextWeapon();
        }

        // A mouse release counts as an attack tap only when the joystick is almost centered
        // (magnitude below 0.05) and the UI does not have focus. This keeps taps aimed at the UI
        // from attacking.
        if (Input.GetMouseButtonUp(0) &&
            m_joystickValue.magnitude < 0.05f &&
            !UIUtil.DoesUIHaveFocus() &&
            unit)
        {
            var attack = unit.GetComponent<Attack>();
            // Only colliders on layers 17 and 18 are considered as targets.
            attack.TryAttackClosestTarget((1 << 17) | (1 << 18));
            ResetIdleTimer();
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added has no effect on a C# event, so this also works
        // when Start skipped the subscriptions.
        EasyJoystick.On_JoystickMoveEnd -= On_JoystickMoveEnd;
        EasyJoystick.On_JoystickMove -= On_JoystickMove;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
        EasyTouch.On_LongTapStart -= On_LongTapStart;
        EasyTouch.On_TouchUp -= On_TouchUp;
    }

    public void On_SwipeEnd(Gesture gesture)
    {
        // Both limits must be met: a swipe of length 100 completed in 0.2 seconds rolls, while the
        // same swipe taking 0.4 seconds does not.
        if (gesture.actionTime < LUNGE_ACTION_TIME && gesture.swipeLength > LUNGE_MAGNITUDE)
        {
            Roll(gesture.swipeVector);
        }
        ResetIdleTimer();
    }

    public void On_JoystickMoveEnd(MovingJoystick move)
    {
        // Resetting the stored value to zero lets mouse releases count as attack taps again.
        m_joystickValue = Vector2.zero;

        if (unit)
        {
            unit.GetComponent<Locomotion>().Stop();
        }
    }

    public void On_JoystickMove(MovingJoystick move)
    {
        m_joystickValue = new Vector2(move.joystickValue.x, move.joystickValue.y);

        // Movement is suppressed in combat-tagged states, but the joystick value is still stored
        // above. The axis is doubled before it is passed to MoveRelative.
        if (unit && m_currentHeroState.tagHash != combatTagHash)
        {
            float speedMultiplier = 2.0f;
            unit.GetComponent<Locomotion>().MoveRelative(move.joystickAxis * speedMultiplier);
        }

        ResetIdleTimer();
    }

    public void On_LongTapStart(Gesture gesture)
    {
        // The flag is set at most once per hold and is cleared by the next On_TouchUp.
        if (unit && m_joystick != null && !m_longTapActive)
        {
            // Check for an active ability.
            List<PlayMakerFSM> effectAbilities = PlayMakerUtil.GetPlayMakerFSMs(unit, PlayMakerFsmName.ACTIVE_ABILITY, true);

            if (effectAbilities.Count > 0)
            {
                m_longTapActive = true;
            }
        } 
    }

    public void On_TouchUp(Gesture gesture)
    {
        if (unit && m_longTapActive)
        {
            m_longTapActive = false;
        }
    }

    public void OnAbilityButtonClick(PlayMakerFSM ability)
    {
    }

    private void AttachNextWeapon()
    {
    }
}
