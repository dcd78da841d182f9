/*
 * Abstract base for unit behaviours that runs a trigger-then-update cycle each frame. Start caches
 * the unit's components and then calls Initialize. Each Update asks CanTrigger; when it is true,
 * PreTrigger runs the subclass's Trigger and records the target and the time. DoUpdate runs
 * afterwards either way. Subclasses change the cycle by overriding these hooks.
 */
using UnityEngine;
using Jallatro;
using Jallatro.Constants;

/// <summary>
/// UnitBehaviour in the game.
/// </summary>
public abstract class UnitBehaviour : GameBehaviour
{
    private GameObject m_target;
    private GameObject m_lastTriggeredTarget;
    private float m_lastTriggerTime;
    private float m_triggerInterval = 2f;
    private float m_triggerDistance = 12f;

    private DestroyableObject m_destroyable;
    private Animator m_animator;
    private UnitStats m_unitStats;

	public DestroyableObject Destroyable { get { return m_destroyable; } }
	public Animator Anim { get { return m_animator; } }
    public UnitStats UnitStats { get { return m_unitStats; } }

    public virtual GameObject Target
    {
        get { return m_target; }
        set { m_target = value; }
    }

    public GameObject LastTriggeredTarget { get { return m_lastTriggeredTarget; } }

    protected virtual void Start () 
	{
		m_destroyable = GetComponent <DestroyableObject> ();
		m_animator = GetComponent <Animator> ();
        m_unitStats = GetComponent <UnitStats> ();

        // Initialize runs after the three components are cached, so overrides can use Destroyable,
        // Anim and UnitStats.
        Initialize();
	}

    public virtual void Initialize ()
    {
    }

    protected virtual float GetTriggerInterval ()
	{
		return m_triggerInterval;
	}

	public virtual float TriggerDistance 
    {
        get { return m_triggerDistance; }
    }

	protected virtual bool TriggerOnInterval ()
	{
		return true;	
	}

	/// <summary>
	/// The unit triggers(executes) the Trigger event.
	/// </summary>
	protected virtual void PreTrigger ()
	{
		Trigger();
        // This is recorded after Trigger, so a Target changed inside Trigger becomes the last
        // triggered target.
        m_lastTriggeredTarget = m_target;
		m_lastTriggerTime = Time.time;
	}

	/// <summary>
	/// Goes through PreTrigger directly and skips CanTrigger.
	/// </summary>
	public virtual void ForceTrigger ()
	{
		PreTrigger();
	}

	protected virtual bool CanTrigger ()
	{
		return true;
	}

	private void Update ()
	{
		// The default CanTrigger returns true, so Trigger fires every frame unless a subclass
		// overrides it, for example by comparing TimeSinceLastTrigger with GetTriggerInterval.
		if (CanTrigger())
        {
			PreTrigger();
        }

		DoUpdate();
	}

	/// <summary>
	/// Each unit behaves its own way when the Trigger event is called.
	/// Put the unit behaviour code here.
	/// </summary>
	public abstract void Trigger();

	protected virtual void DoUpdate () {}

    public bool InTriggerDistance
    {
        get
        {
            // Unity's bool conversion treats destroyed objects as false as well as null.
            if (!Target)
            {
                return false;
            }
            return DistanceCheck (Target, TriggerDistance);
        }
    }

	protected float TimeSinceLastTrigger ()
	{
		// m_lastTriggerTime starts at zero, so before the first trigger this equals Time.time.
		return Time.time - m_lastTriggerTime;
	}
}
