/*
 * Fills one leaderboard row from a LeaderboardInfoModel. It swaps between the normal and selected
 * backgrounds and shows the points, name, rank icon and rank text. Every widget is optional and is
 * skipped when unassigned, and a null model leaves the row as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;

public class LeaderboardGridItem : MonoBehaviour
{
	public Image defaultBackground;
	public Image selectedBackground;
	public Image rankIcon;
	public Text rankText;
	public Text nameText;
    public Image pointsIcon;
	public Text pointsText;

	protected LeaderboardInfoModel model { get; private set; }

	public void Populate(LeaderboardInfoModel model)
	{
		this.model = model;

		if(model != null)
		{
			// The background swap runs only when both images are assigned, so neither background
			// is ever toggled on its own.
			if (defaultBackground && selectedBackground)
			{
				if (defaultBackground)
				{
					defaultBackground.gameObject.SetActive(!model.isSelected);
				}

				if (selectedBackground)
				{
					selectedBackground.gameObject.SetActive(model.isSelected);
				}
			}

            if (pointsText)
            {
                pointsText.text = model.points.ToString();
            }
		

			if (nameText)
			{
				// A null or empty name is shown as a question mark.
				nameText.text = !string.IsNullOrEmpty(model.name) ? model.name : "?";
			}
		 
            if (rankIcon)
            {
	            // Ranks up to 9 get an icon loaded by path, so rank 3 loads
	            // UI/Icons/tournament/rank3. Higher ranks hide the icon and rely on the rank text.
	            if (model.rank <= 9)
	            {
					string path = "UI/Icons/tournament/rank" + model.rank;
					rankIcon.sprite = SpriteHelper.instance.LoadSprite(path, false);
	                rankIcon.gameObject.SetActive(true);
	            }
	            else
	            {
	                rankIcon.gameObject.SetActive(false);
	            }
		    }

			if (rankText)
			{
				rankText.text = UserTournamentHelper.instance.GetRankText(model.rank);
			}
		}
	}
}
