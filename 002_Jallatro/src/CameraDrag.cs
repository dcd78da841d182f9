using UnityEngine;
using Jallatro.Utils;

public class CameraDrag : MonoBehaviour {
    public Camera cam;
    public float dragBufferLength = 10f;
    public float deltaAdjustment = 20f;
    public Vector3 boundSize = new Vector3(5, 0, 5);

    private Vector3 m_startDrag = Vector3.zero;
    private Vector3 m_endDrag;
    private Vector3 m_lastMousePosition = Vector3.zero;

    private float m_lengthDragged = 0;
    private Vector3 m_originalPosition;

    // Use this for initialization
    void Start () {
        m_originalPosition = GetComponent<Camera>().transform.position;
    }
    
    // Update is called once per frame
    void Update () {
        Vector3 currentMousePosition = Input.mousePosition;
        float distance = Vector3.Distance(m_lastMousePosition, currentMousePosition);
     
        // on the frame you pressed down your left mouse button
        // capture the starting position of where you started drag on the screen
        if (m_startDrag == Vector3.zero)
        {

            if (Input.GetMouseButton(0) || Input.touchCount == 1)
            {
                m_startDrag = currentMousePosition;
                m_lastMousePosition = currentMousePosition;
            }
        }

        // while you are holding down your left mouse button or a single touch
        if (Input.GetMouseButton(0) || Input.touchCount == 1)
        {
            if (m_lastMousePosition != currentMousePosition && m_startDrag != currentMousePosition)
            {
                m_lengthDragged += distance;

                if (m_lengthDragged >= dragBufferLength)
                {
                    Vector3 diff = m_lastMousePosition - currentMousePosition;
                    Vector3 endDrag = new Vector3(diff.x, 0, diff.y);

                    // calculate the endDrag (diff divided by deltaAdjustment is a speed factor here)
                    Vector3 adjustedPosition = GetComponent<Camera>().transform.position - (endDrag / deltaAdjustment);

                    // prevent camera from going beyond certain position
                    if ( !(adjustedPosition.x < (m_originalPosition.x - boundSize.x)) &&
                        !(adjustedPosition.x > (m_originalPosition.x + boundSize.x)) &&
                        !(adjustedPosition.z < (m_originalPosition.z - boundSize.z)) &&
                        !(adjustedPosition.z > (m_originalPosition.z + boundSize.z)))
                        GetComponent<Camera>().transform.position = adjustedPosition; // move the camera by the drag amount
                }
            }
            
        }

        TouchPhase currentPhase = TouchPhase.Canceled;

        if (Input.touchCount == 1)
        {
            currentPhase = Input.touches[0].phase;
        }


       
        // on the frame you let go of your left mouse button or the touch ends
        // reset the drag state
        if(Input.GetMouseButtonUp(0) || currentPhase == TouchPhase.Ended )
        {
            m_lengthDragged = 0;
            
            m_startDrag = Vector3.zero;
        }

        m_lastMousePosition = currentMousePosition;
    }
}
