using UnityEngine;
using UnityEngine.UI;

public class UserLevelUpGridItem : MonoBehaviour
{
	/// the component which will show the previous value
	public Text previousValueText;
	
	/// the component which will show the new value
	public Text newValueText;
	
	public void Populate(int previousValue, int newValue)
	{
		if(previousValueText)
		{
			previousValueText.text = previousValue.ToString();
		}
		if(newValueText)
		{
			newValueText.text = newValue.ToString();
		}
	}
}
