/*
 * Lights one to three earned stars on a campaign map node.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignNode : MonoBehaviour
{
	public Text levelLabel;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public Image chestIcon;

	public void ShowStars(int stars)
	{
		// Zero, any value outside 1–3, or an unassigned star leaves the stars unchanged. Example:
		// 2 shows star1 and star2 and hides star3.
		if (stars != 0 && star1 != null && star2 != null && star3 != null)
		{
			if (stars == 1)
			{
				star1.gameObject.SetActive(true);
				star2.gameObject.SetActive(false);
				star3.gameObject.SetActive(false);
			}
			if (stars == 2)
			{
				star1.gameObject.SetActive(true);
				star2.gameObject.SetActive(true);
				star3.gameObject.SetActive(false);
			}
			if (stars == 3)
			{
				star1.gameObject.SetActive(true);
				star2.gameObject.SetActive(true);
				star3.gameObject.SetActive(true);
			}
		}
	}
}
