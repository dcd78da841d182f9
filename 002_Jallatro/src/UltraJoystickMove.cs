/*
 * Carries one joystick event's data and converts its axis to a heading measured from +y toward +x,
 * so (1, 0) gives 90 degrees and (0, 1) gives 0.
 */
using UnityEngine;

public class UltraJoystickMove
{
    public string joystickName;
    public Vector2 joystickAxis;
    public int fingerIndex;

    public float Axis2Angle(bool inDegree = true)
    {
        float angle = Mathf.Atan2(joystickAxis.x, joystickAxis.y);

        if (inDegree)
        {
            angle *= Mathf.Rad2Deg;
        }
        
        return angle;
    }
}
