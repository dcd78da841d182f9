using UnityEngine;

namespace Jallatro.Utils
{
    public class CameraUtil
    {
        public CameraUtil()
        {
        
        }

        private static Plane m_worldPlane = new Plane(new Vector3(0f, 1f, 0f), 0f);

        /// <summary>
        /// Get active game camera in scene
        /// </summary>
        /// <returns>the game camera</returns>
        public static Camera GetMainCamera()
        {
            Camera cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

            return cam;
        }

        /// <summary>
        /// Get active UI camera in scene
        /// </summary>
        /// <returns>the ui camera</returns>
        public static Camera GetUICamera()
        {
            Camera cam = null;
            GameObject camObject = GameObject.FindWithTag("main_ui_camera");
            if (camObject != null)
            {
                cam = camObject.GetComponent<Camera>();
            }
            return cam;
        }

        /// <summary>
        /// Check nearly on the same point
        /// </summary>
        /// <param name="a">The first value to check</param>
        /// <param name="b">The seconds value to check</param>
        /// <returns>Are these float values are close to be the same</returns>
        public static bool AreAlmostEqual(float a, float b)
        {
            return Mathf.Abs(a - b) < 0.2f;
        }

        /// <summary>
        /// Check two points nearly on the same position
        /// </summary>
        /// <param name="a">The first vector to check</param>
        /// <param name="b">The seconds vector to check</param>
        /// <returns>Are these values equal</returns>
        public static bool AreAlmostEqual(Vector3 a, Vector3 b)
        {
            bool areEqual = false;
            // NOTE: sometimes x and z are shifted in this check
            if (AreAlmostEqual(a.x, b.x) && AreAlmostEqual(a.y, b.y) && AreAlmostEqual(a.z, b.z))
            {
                areEqual = true;
            }

            return areEqual;
        }

        public static Vector3 GetWorldPoint(Ray ray)
        {
            Vector3 hitCoordinates = Vector3.zero;

            float distance;
            if (m_worldPlane.Raycast(ray, out distance))
            {
                hitCoordinates = ray.GetPoint(distance);
            }

            return hitCoordinates;
        }

        public static float GetCurrentDistanceFromFocus(Camera cam)
        {
            return Vector3.Distance(cam.transform.position, GetCameraFocusCoordinates(cam));
        }

        public static Vector3 GetCoordinatesOfGesturePosition(Camera cam, Vector2 gesturePosition)
        {
            Ray ray = cam.ScreenPointToRay(gesturePosition);

            return GetWorldPoint(ray);
        }

        public static Vector3 GetPositionOfMouse(Camera cam)
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);

            return GetWorldPoint(ray);
        }

        public static Vector3 GetCameraFocusCoordinates(Camera cam)
        {
            Ray ray = cam.ScreenPointToRay(new Vector2(cam.pixelWidth / 2, cam.pixelHeight / 2));

            return GetWorldPoint(ray);
        }

        public static void FocusCameraOnCoordinates(Camera cam, Vector3 targetCoordinates, float distanceToTarget)
        {
            Vector3 cameraPosition = cam.transform.position + cam.transform.forward * distanceToTarget;
            Vector3 offset = targetCoordinates - cameraPosition;

            if (offset != Vector3.zero)
            {
                cam.transform.position += offset;
            }
        }

        public static void FocusCameraOnCoordinates(Camera cam, Vector3 targetCoordinates)
        {
            float distanceToTarget = GetCurrentDistanceFromFocus(cam);

            FocusCameraOnCoordinates(cam, targetCoordinates, distanceToTarget);
        }

        public static void MoveCameraToDistanceFromFocus(Camera cam, float distanceToTarget)
        {
            FocusCameraOnCoordinates(cam, GetCameraFocusCoordinates(cam), distanceToTarget);
        }

        public static Vector3 ClampCoordinates(Vector3 coordinates, Vector3 minCoordinates, Vector3 maxCoordinates)
        {
            float coordX = Mathf.Clamp(coordinates.x, minCoordinates.x, maxCoordinates.x);
            float coordZ = Mathf.Clamp(coordinates.z, minCoordinates.z, maxCoordinates.z);

            Vector3 newCoordinates = new Vector3(coordX, 0f, coordZ);
            return newCoordinates;
        }
    }
}
