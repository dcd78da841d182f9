/*
 * Builds one level marker lazily. Start caches the UI camera, the screen rectangle and this
 * RectTransform. Update then checks each frame until the node exists, and createOnStart builds it
 * at once. CreateNode picks a prefab by state, parents it here and fills label, stars, chest and
 * click from the public fields. Those fields must be set before creation to take effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using UBHelpers = Jallatro.Helpers;
using UBUtils = Jallatro.Utils;

public class CampaignNodeCreator : MonoBehaviour {
	public enum CampaignNodeState {
		Completed,
		Locked,
		Current,
	}
	
	public GameObject current;
	public GameObject completed;
	public GameObject locked;

	[HideInInspector]
	public int starCount   = 0;
	[HideInInspector]
	public int levelIndex  = -1;
	[HideInInspector]
	public CampaignNodeState state = CampaignNodeState.Completed;

	[HideInInspector]
	public bool createOnStart = false;

	[HideInInspector]
	public UnityEngine.Events.UnityAction clickAction = null;

	[HideInInspector]
	public bool showChestIcon = false;

	bool m_hasBeenCreated = false;
	Rect m_screenRect;

	RectTransform m_rectTransform;
	Camera m_camera;

	void Start() {
		m_camera = UBUtils.CameraUtil.GetUICamera();
		
		m_screenRect = new Rect(0, 0, Screen.width, Screen.height);

		m_rectTransform = GetComponent<RectTransform>();

		if (createOnStart) {
			CreateNode();
		}
	}

	void Update() {
		if (m_hasBeenCreated) {
			return;
		}

		// Only the pivot point is tested, so a marker with a visible edge but an off-screen pivot
		// stays unbuilt.
		Vector2 screenPoint = m_camera.WorldToScreenPoint(m_rectTransform.position);

		if (m_screenRect.Contains(screenPoint)) {
			CreateNode();
		}
	}

	void CreateNode() {
		if (m_hasBeenCreated) {
			return;
		}

		// Set before instantiating so that any later call from Update or Start returns early.
		m_hasBeenCreated = true;

		GameObject node;

		if (state == CampaignNodeState.Completed) {
			node = GameObject.Instantiate(completed);
		} else if (state == CampaignNodeState.Current) {
			node = GameObject.Instantiate(current);
			AddCircleThingy (node);
		} else {
			node = GameObject.Instantiate(locked);
		}

		node.transform.SetParent(this.transform);
		node.transform.localPosition = Vector3.zero;
		node.transform.localScale = Vector3.one;

		Button button = node.GetComponentInChildren<Button>();

		if (button && clickAction != null) {
			button.onClick.AddListener(clickAction);
		}

		CampaignNode campaignNode = node.GetComponent<CampaignNode>();

		if (campaignNode) {
			if (campaignNode.levelLabel) {
				campaignNode.levelLabel.text = levelIndex.ToString();
			}

			campaignNode.ShowStars(starCount);

			if (campaignNode.chestIcon) {
				campaignNode.chestIcon.gameObject.SetActive (showChestIcon);
			}
		}
	}

	void AddCircleThingy(GameObject node){
		// Shimmer is added only at user level 10 or lower; with no user instance, none is added.
		if (UBHelpers.UserHelper.instance != null && UBHelpers.UserHelper.instance.GetLevel() <= 10) {
			UBUtils.GameObjectUtil.GetOrCreateComponent<ButtonShimmer> (node);
		}
	}
}
