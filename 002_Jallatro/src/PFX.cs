/*
 * Fires particle-effect events through the PFXController on an object. Notify forwards an event
 * name, with an optional delay, to the controller on the given object. Play looks up the source
 * controller's effects for an event and fires them on the destination's controller at the
 * destination's position.
 */
using UnityEngine;

/// <summary>
/// Static utility class that handles the invoking of PFX Events defined on an object
/// </summary>
public static class PFX
{
    public static void Notify(Component context, string eventName)
    {
        if (context != null)
        {
            // Forwards to the GameObject overload with the default delay of 0.
            PFX.Notify(context.gameObject, eventName);
        }
    }

    public static void Notify(GameObject context, string eventName, float delay = 0)
    {
        // The Unity object check also treats destroyed objects as missing.
        if (context)
        {
            PFXController controller = context.GetComponent<PFXController>();
            if (controller != null)
            {
                controller.Fire(eventName, delay);
            }
        }
    }

    public static void Play(GameObject destination, GameObject source, string eventName)
    {
        if (destination)
        {
            PFXController controller = destination.GetComponent<PFXController>();
            PFXController other = source.GetComponent<PFXController>();

            PFXEntry[] effects = null;
            if (other != null)
                effects = other.GetAllPFXForEvent(eventName);

            if (effects != null && controller != null)
            {
                foreach (PFXEntry entry in effects)
                {
                    // Only FireInPlace and Follow entries are played; entries with any other
                    // behavior are skipped.
                    if (entry.behavior == PFXBehavior.FireInPlace)
                    {
                        controller.FireWithTransform(entry, destination.transform.position);
                    }
                    else if (entry.behavior == PFXBehavior.Follow)
                    {
                        // Follow entries are given the destination object, so the effect can track
                        // it.
                        controller.FireWithFollow(destination, entry, destination.transform.position);
                    }
                }
            }
        }
    }
}
