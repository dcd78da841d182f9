/*
 * Runs queued UI actions one at a time, highest first, while the player is idle. QueueAction keeps
 * the list ordered with the front entry first. Every 0.25 seconds of real time, Update tries to
 * start that front action. The running action stays in currentAction until it reports back through
 * OnActionComplete, and nothing else starts before then. The lookup and removal helpers let other
 * managers avoid queuing duplicates.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Config;

public class IdleActionManager : MonoBehaviourSingleton<IdleActionManager>
{
	//constants
	private const float UPDATE_DELAY = 0.25f;

	//public properties
    public Jallatro.Data.Idle.IdleAction currentAction { get; private set; }
    /// <summary>
    /// Starts at zero, so the first check runs on the first frame after startup.
    /// </summary>
    public float lastUpdateTime { get; private set; }

	//private properties
    private List<Jallatro.Data.Idle.IdleAction> m_queue = new List<Jallatro.Data.Idle.IdleAction>();

	//Awake is called when the script instance is being loaded.
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	//Update is called every frame, if the MonoBehaviour is enabled.
	protected void Update()
	{
		float time = Time.realtimeSinceStartup;

        if (time > lastUpdateTime + UPDATE_DELAY)
        {
            lastUpdateTime = time;
            ExecuteNextAction();
        }
	}

    public Jallatro.Data.Config.IdleActionsConfig GetConfig()
	{
		// Priorities come from the idle_actions section of the game config.
		return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<Jallatro.Data.Config.IdleActionsConfig>("config", "idle_actions");
	}

    public int GetActionPriority<T>() where T : Jallatro.Data.Idle.IdleAction
    {
        int value = 0;
        Jallatro.Data.Config.IdleActionsConfig config = GetConfig();
        if (config != null && config.priorities != null)
        {
            string typeName = typeof(T).Name;
            // Keys are the type's short Name without namespace. A missing key or config leaves the
            // priority at 0.
            config.priorities.TryGetValue(typeName, out value);
        }

        return value;
    }

    //this function will execute the next action in the queue if it's not already running an action and the action passes a check of whether or not it can be executed
    private void ExecuteNextAction()
    {
        // Only the front action is tried. If it cannot execute yet, every action behind it waits
        // too.
        if (currentAction == null && m_queue.Count > 0)
        {
            if (m_queue[0].CanExecute())
            {
                currentAction = m_queue[0];
                m_queue.RemoveAt(0);
                // Removed from the queue before Execute, so an action that queues new work during
                // Execute cannot be picked up again.
                currentAction.Execute();
            }
        }
    }

    //this is the callback function than an action will fire when it's complete. If the action is the active current action, clear it.
    public void OnActionComplete(Jallatro.Data.Idle.IdleAction action)
    {
        // Completion reported by any other action is ignored, and the slot stays busy until the
        // current action itself reports.
        if (currentAction == action)
        {
            currentAction = null;
        }
    }

    //this is the function that adds an action to the queue, optionally removing any queued actions of the same type first
    public void QueueAction(Jallatro.Data.Idle.IdleAction action, bool replaceExistingActionsOfSameType = false)
    {
        if (replaceExistingActionsOfSameType)
        {
            // Replacement matches the exact runtime type, so subclasses of that type stay queued.
            RemoveQueuedActionsByType(action.GetType());
        }

        m_queue.Add(action);
        // Ordering comes from IdleAction's own comparison. After the reverse, index 0 holds the
        // action that compares greatest.
        m_queue.Sort();
        m_queue.Reverse();             // Note: Sorting low to high and executing from Index 0 would be most natural but doesn't seem to run sorts well(on same device) reversing for now
    }

    public List<Jallatro.Data.Idle.IdleAction> GetQueuedActionsByType(System.Type type)
	{
        List<Jallatro.Data.Idle.IdleAction> actions = new List<Jallatro.Data.Idle.IdleAction>();

        foreach (Jallatro.Data.Idle.IdleAction action in m_queue)
		{
			// Exact type match. The generic overload below uses "is" and also returns subclasses.
			if (action.GetType() == type)
			{
                actions.Add(action);
			}
		}

        return actions;
	}

    public List<T> GetQueuedActionsByType<T>() where T : Jallatro.Data.Idle.IdleAction
    {
        List<T> actions = new List<T>();

        foreach (Jallatro.Data.Idle.IdleAction action in m_queue)
        {
            if (action is T)
            {
                actions.Add(action as T);
            }
        }

        return actions;
    }

    public bool HasQueuedActionsByType(System.Type type)
	{
		bool value = false;
        List<Jallatro.Data.Idle.IdleAction> actions = GetQueuedActionsByType(type);
		if (actions != null && actions.Count > 0)
		{
			value = true;
		}

		return value;
	}

    public bool HasQueuedActionsByType<T>() where T : Jallatro.Data.Idle.IdleAction
    {
        bool value = false;
        List<T> actions = GetQueuedActionsByType<T>();
        if (actions != null && actions.Count > 0)
        {
            value = true;
        }

        return value;
    }

    public void RemoveQueuedActionsByType(System.Type type)
	{
		// Iterates backwards so removing an item never shifts an unvisited one into an index
		// already checked.
		for (int i = m_queue.Count - 1; i >= 0; i--)
        {
            Jallatro.Data.Idle.IdleAction action = m_queue[i];
            if (action.GetType() == type)
			{
				m_queue.RemoveAt(i);
			}
		}
	}
}
