using UnityEngine;
using Jallatro.Data.Items;

public class DisableFenceTile : MonoBehaviour
{

}
