using UnityEngine;
using Jallatro.Data.Items;

public class DisableRotateToRoad : MonoBehaviour
{

}
