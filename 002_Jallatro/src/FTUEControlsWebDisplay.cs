/*
 * Adds three web-specific control hint objects (move, attack, force attack) to the panel passed to
 * Populate, places them at sibling indices 1 to 3 and starts them hidden. Each Activate or
 * Deactivate override runs the base behaviour and then calls the matching Show or Hide, which
 * toggles that one hint object. Populate must run before any Show or Hide call, because those use
 * the fields without a null check. OnDestroy destroys the three instances again.
 */
using UnityEngine;
using Jallatro.Utils;

public class FTUEControlsWebDisplay : FTUEControlsDisplay {
    private GameObject m_ftueControlsMove;
    private GameObject m_ftueControlsAttack;
    private GameObject m_ftueControlsForceAttack;

    public override void Populate(GameObject panel) {
        base.Populate(panel);

        // Instantiate.
        m_ftueControlsMove = UltraAssetManager.Instantiate("gui/FTUEControlsWebMove");
        // Sibling order sets draw order, so later siblings are drawn on top; the message display
        // is placed by its own index elsewhere.
        UIUtil.AttachChild(panel, m_ftueControlsMove, false);

        RectTransform rtMove = m_ftueControlsMove.GetComponent<RectTransform>();
        rtMove.SetSiblingIndex(1);

        m_ftueControlsAttack = UltraAssetManager.Instantiate("gui/FTUEControlsWebAttack");
        UIUtil.AttachChild(panel, m_ftueControlsAttack, false);

        RectTransform rtAttack = m_ftueControlsAttack.GetComponent<RectTransform>();
        rtAttack.SetSiblingIndex(2);

        m_ftueControlsForceAttack = UltraAssetManager.Instantiate("gui/FTUEControlsWebForceAttack");
        UIUtil.AttachChild(panel, m_ftueControlsForceAttack, false);

        RectTransform rtForce = m_ftueControlsForceAttack.GetComponent<RectTransform>();
        rtForce.SetSiblingIndex(3);

        // Deactivate all the UI initially.
        m_ftueControlsMove.SetActive(false);
        m_ftueControlsAttack.SetActive(false);
        m_ftueControlsForceAttack.SetActive(false);
    }

    /// <summary>
    /// Destroys the instances created by Populate; the null checks cover a component destroyed
    /// before Populate ever ran.
    /// </summary>
    private void OnDestroy() {
        if (m_ftueControlsMove != null) {
            GameObject.Destroy(m_ftueControlsMove);
        }
        
        if (m_ftueControlsAttack != null) {
            GameObject.Destroy(m_ftueControlsAttack);
        }

        if (m_ftueControlsForceAttack != null) {
            GameObject.Destroy(m_ftueControlsForceAttack);
        }

        // Clearing the fields keeps later calls from reaching the destroyed objects.
        m_ftueControlsMove = null;
        m_ftueControlsAttack = null;
        m_ftueControlsForceAttack = null;
    }

    /// <summary>
    /// The position only goes to the base class; the web hint is shown wherever its prefab places
    /// it.
    /// </summary>
    public override void ActivateMoveControls(Vector2 position) {
        base.ActivateMoveControls(position);

        this.ShowMoveControls();
    }

    public override void DeactivateMoveControls() {
        base.DeactivateMoveControls();

        this.HideMoveControls();
    }    

    /// <summary>
    /// Throws if Populate has not run, since m_ftueControlsMove is still null then.
    /// </summary>
    public override void ShowMoveControls() {
        base.ShowMoveControls();
        m_ftueControlsMove.SetActive(true);
    }

    public override void HideMoveControls() {
        base.HideMoveControls();
        m_ftueControlsMove.SetActive(false);
    }

    public override void ActivateAttackControls(Vector2 position) {
        base.ActivateAttackControls(position);

        this.ShowAttackControls();
    }

    public override void DeactivateAttackControls() {
        base.DeactivateAttackControls();

        this.HideAttackControls();
    }

    public override void ShowAttackControls() {
        base.ShowAttackControls();
        m_ftueControlsAttack.SetActive(true);
    }

    public override void HideAttackControls() {
        base.HideAttackControls();
        m_ftueControlsAttack.SetActive(false);
    }

    public override void ActivateForceAttackControls() {
        base.ActivateForceAttackControls();

        this.ShowForceAttackControls();
    }

    public override void DeactivateForceAttackControls() {
        base.DeactivateForceAttackControls();

        this.HideForceAttackControls();
    }

    public override void ShowForceAttackControls() {
        base.ShowForceAttackControls();
        m_ftueControlsForceAttack.SetActive(true);
    }

    public override void HideForceAttackControls() {
        base.HideForceAttackControls();
        m_ftueControlsForceAttack.SetActive(false);
    }
}
