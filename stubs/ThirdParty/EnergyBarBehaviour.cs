// Stand-in for the energy bar widget script: plain state (values, icon and the energy type it shows); it draws nothing.
using UnityEngine;

public class EnergyBarBehaviour : MonoBehaviour
{
    public int currentValue;
    public int maxValue;
    public Sprite iconSprite;
    [SerializeField] string energyType;

    public void Populate(string energyType) { this.energyType = energyType; }
}
