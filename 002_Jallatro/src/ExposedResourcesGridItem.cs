using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A GridItem for the resource panel, displaying an icon and resource name.
/// </summary>
public class ExposedResourcesGridItem:MonoBehaviour
{
	public Sprite Icon
	{
		get { return icon.GetComponent<Image>().sprite; }
		set { icon.GetComponent<Image>().sprite = value; }
	}
	
	public string Quantity
	{
		get { return quantity.GetComponent<Text>().text; }
		set { quantity.GetComponent<Text>().text = value; }
	}
	public GameObject icon;
	public GameObject quantity;
}
