// Stand-in for NobleMuffins TurboSlicer (mesh slicing): no mesh is cut. shatter tells the object's slice handler that
// a slice is about to happen and that it is done (with no pieces), and returns the (empty) pieces.
using UnityEngine;

public abstract class AbstractSliceHandler : MonoBehaviour
{
    public virtual void PrepareForSlice() { }
    public virtual void handleSlice(GameObject[] results) { }
}

public class Sliceable : MonoBehaviour
{
}

public class TurboSlice : MonoBehaviour
{
    static TurboSlice current;

    public static TurboSlice instance
    {
        get
        {
            if (current == null) current = new GameObject("TurboSlicer").AddComponent<TurboSlice>();
            return current;
        }
    }

    public GameObject[] shatter(GameObject go, int steps)
    {
        GameObject[] pieces = new GameObject[0];
        AbstractSliceHandler handler = go.GetComponent<AbstractSliceHandler>();
        if (handler != null)
        {
            handler.PrepareForSlice();
            handler.handleSlice(pieces);
        }
        return pieces;
    }
}
