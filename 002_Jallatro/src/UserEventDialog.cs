/*
 * Base dialog for a scheduled user event. Populate stores the schedule and origin, then looks up
 * the event template. On first use it instantiates the panel prefab for that template type into
 * the layout, and it passes the data to the panel on every call. Subclasses read the stored
 * configs after calling base.Populate.
 */
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Utils;

public class UserEventDialog : BaseDialog
{
    public LayoutGroup mainLayout;
    public UserEventPanel userEventPanel;

    /// <summary>
    /// Set only through Populate, so OnUnstack can repopulate with the same values.
    /// </summary>
    protected Jallatro.Data.Config.UserEventScheduleConfig scheduleConfig { get; private set; }
    protected Jallatro.Data.Config.UserEventTemplateConfig templateConfig { get; private set; }
    protected string navActionOrigin { get; private set; }
    
    public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate(scheduleConfig, navActionOrigin);
        }
    }

    /// <summary>
    /// navActionOrigin defaults to "city" and is forwarded unchanged to the panel.
    /// </summary>
    public virtual void Populate(Jallatro.Data.Config.UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
    {
        this.scheduleConfig = scheduleConfig;
        this.navActionOrigin = navActionOrigin;

        if (scheduleConfig != null)
        {
            templateConfig = Jallatro.Helpers.UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
            
            if (templateConfig != null)
            {
                // The panel is created only while none exists. Later calls reuse it even if the
                // template type changes.
                if (mainLayout && userEventPanel == null)
                {
                    string path = Jallatro.Helpers.UserEventHelper.instance.GetPanelPath(templateConfig.type);

                    if (!string.IsNullOrEmpty(path))
                    {
                        GameObject go = UltraAssetManager.Instantiate(path);

                        if (go)
                        {
                            UIUtil.AttachChild(mainLayout.gameObject, go, false);
                            // Puts the panel before the existing children so the layout shows it
                            // first.
                            go.transform.SetAsFirstSibling();

                            userEventPanel = GameObjectUtil.GetComponent<UserEventPanel>(go, false);
                        }
                    }
                }
            }

            if (userEventPanel)
            {
                userEventPanel.Populate(scheduleConfig, navActionOrigin);
            }
        }
    }
}
