using UnityEngine;
using Jallatro.Data.Items;

public class DisableGroundTile : MonoBehaviour
{

}
