using UnityEngine;
using Jallatro;
using Jallatro.Utils;

/// <summary>
/// Web hero controls. 
/// </summary>
public class HeroControlsWeb : HeroControls {

  private const float MANUAL_DELAY = 0.25f;
  private const float ENEMY_SPHERE_CAST_RADIUS = 1.5f;
  private const float GROUND_SPHERE_CAST_RADIUS = 0.1f;  
  private const float SCROLL_WHEEL_ZOOM_MULTIPLIER = 10.0f;
  private GameObject m_selectedTarget = null;
  private GameObject m_mouseOverTarget = null;
  private Vector3 m_mouseOverPosition = Vector3.zero;
  private Vector3 m_prevMousePosition = Vector3.zero;
  private float m_manualTimer = 0f;
  private bool m_manualEnabled = false;
  private bool m_forceAttackEnabled = false;

  public HeroControlsWeb() : base() {}

  protected override void Awake() {
    base.Awake();
    Reset();
  }

  /// <summary>
  /// Resets this instance. This is called during Awake and OnDestroy. 
  /// </summary>
  private void Reset() {
    m_selectedTarget = null;
    m_mouseOverTarget = null;
    m_mouseOverPosition = Vector3.zero;
    m_prevMousePosition = Vector3.zero;
    m_manualTimer = 0f;
    m_manualEnabled = false;
    m_forceAttackEnabled = false;
  }

  // Properties --------------------------------------------

  /// <summary>
  /// Gets a value indicating whether force attack is enabled.
  /// </summary>
  /// <value><c>true</c> if force attack is enabled; otherwise, <c>false</c>.</value>
  public bool forceAttackEnabled {
    get { return m_forceAttackEnabled; }
  }

  // Events ------------------------------------------------
  
  protected override void Start() {
    base.Start();
    EasyTouch.On_SimpleTap += OnAnyClick;
    EasyTouch.On_DoubleTap += OnAnyClick;
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    EasyTouch.On_SimpleTap -= OnAnyClick;
    EasyTouch.On_DoubleTap -= OnAnyClick;
    Reset();
  }

  protected override void Update () {
    // Make sure we have an active battle.
    if(BattleManager.instance == null || !BattleManager.instance.isBattleActive) {
      return;
    }
    
    // Process inputs.
    base.Update();
    try {
      if(m_prevMousePosition != Input.mousePosition) {
        m_mouseOverTarget = SphereCastEnemy(Input.mousePosition);
        SphereCastGround(Input.mousePosition, out m_mouseOverPosition);
      }

      // Track mouse down timer for manual control.      
      m_prevMousePosition = Input.mousePosition;
      m_manualTimer = Input.GetMouseButton(0) ? m_manualTimer + Time.deltaTime : 0f;

      // Determine manual state.
      if(!m_manualEnabled && m_manualTimer >= MANUAL_DELAY) {
        m_manualEnabled = true;
      }
      else if(m_manualEnabled && m_manualTimer <= 0f) {
        m_manualEnabled = false;
        ClearAttackTarget();
        HeroStop();
      }

      // Handle key events.
      if(Input.GetKeyDown(KeyCode.LeftShift)) { // shift
        m_forceAttackEnabled = true;
        ClearAttackTarget();
        HeroStop();
      }
      else if(Input.GetKeyUp(KeyCode.LeftShift)) { // shift
        m_forceAttackEnabled = false;
      }     
      if(Input.GetKeyUp(KeyCode.Space)) {
        HeroRollToScreenPosition(Input.mousePosition);
      }

      // Forward zoom in/out to our camera.
      if(snCamera != null) {
        float scroll = Input.GetAxis("Mouse ScrollWheel") * SCROLL_WHEEL_ZOOM_MULTIPLIER;
        if(!Mathf.Approximately(scroll, 0f)) {
          snCamera.NotifyZoom(scroll);
        }
      }
    }
    catch(System.Exception e) {
      // During a re-login, the camera can be briefly deactivated.
      Debug.LogWarning("HeroControlsWeb.Update exception " + e);
    }

    // Update cursor.
    UpdateCursor();

    // Update hero.
    if(m_manualEnabled) {
      UpdateHeroManual();
    }
    else {
      UpdateHeroAuto();
    }
  }

  /// <summary>
  /// Updates the cursor depending on what the mouse is hovering over.
  /// </summary>
  private void UpdateCursor() {
    // Update default cursor.
    if(m_mouseOverTarget != null) {
      InputUtil.ShowAttackCursor();
    }
    else if(m_mouseOverPosition != Vector3.zero) {
      InputUtil.ShowMoveCursor();
    }
    else {
      InputUtil.ShowDefaultCursor();
    }
  }

  /// <summary>
  /// Updates the hero controls when manual movement is enabled.
  /// </summary>
  private void UpdateHeroManual() {
    if(currHero == null) {
      return;
    }

    if(m_forceAttackEnabled) {
      DoForceAttack(Input.mousePosition);
    }
    else if(m_mouseOverTarget != null) {
      m_selectedTarget = m_mouseOverTarget;      
      UpdateHeroAuto();
    }
    else {
      HeroMoveToScreenPosition(Input.mousePosition);
    }
  }

  /// <summary>
  /// Updates the hero controls when in auto movement / combat mode.
  /// </summary>
  private void UpdateHeroAuto() {
    if(currHero == null) {
      return;
    }

    // Get components.
    Attack attack = currHero.GetComponent<Attack>();
    Locomotion loco = currHero.GetComponent<Locomotion>();
    DestroyableObject currHeroDestroyable = currHero.GetComponent<DestroyableObject>();

    if(currHeroDestroyable == null || currHeroDestroyable.destroyed) {
      m_selectedTarget = null;
    }

    if(m_selectedTarget != null) {
      DestroyableObject destroyable = m_selectedTarget.GetComponent<DestroyableObject>();
      if(destroyable == null || destroyable.destroyed) {
        GameObject invalidTarget = m_selectedTarget;

        // Clear invalid target.
        m_selectedTarget = null;

        // Clear attack manager target.
        if(IsAttacking() && attack != null && attack.Target == invalidTarget) {          
          attack.Target = null;
          attack.Cancel();
        }

        // Clear locomotion chase target.
        if(IsMoving() && loco != null && loco.ChaseTarget == invalidTarget) {
          loco.ChaseTarget = null;
        }
      }
    }

    // Sync up any player selected target between NextGen and legacy systems.
    Targetting legacyTargetting = currHero.GetComponent<Targetting>();
    if(legacyTargetting != null && m_selectedTarget != null && legacyTargetting.PlayerSelectedTarget != m_selectedTarget) {
      legacyTargetting.PlayerSelectedTarget = m_selectedTarget;
    }

    if(m_selectedTarget != null && attack != null && loco != null) {
      // Check if we're rolling.
      if(IsRolling()) {
        // Cancel chase.
        if(loco.ChaseTarget != null) {
          loco.ChaseTarget = null;
        }
      }
      else {
        float relativeDistance;
        if(DistanceUtil.IsInRelativeAttackRange(currHero, m_selectedTarget, 0.8f, 1.0f, out relativeDistance)) {
          if(loco.ChaseTarget != null) {
            loco.ChaseTarget = null;
          }
          if(!IsAttacking()) {
            HeroAttack();
          }
        }
        else if(loco.ChaseTarget != m_selectedTarget) {
          loco.ChaseTarget = m_selectedTarget;
        }
      }
    }    
  }

  /// <summary>
  /// Called for any screen click event.
  /// Routes the click to a force attack, or to targeting an enemy or moving on the ground.
  /// </summary>
  /// <param name="gesture">Gesture.</param>
  private void OnAnyClick(Gesture gesture) {
    if(UIUtil.DoesUIHaveFocus()) {
      return;
    }

    Vector3 screenPosition = gesture.position;    
    if(m_forceAttackEnabled) {      
      DoForceAttack(screenPosition);
    }
    else {
      DoTargetOrMove(screenPosition);
    }
  }

  /// <summary>
  /// Forces an attack at the moused over location, or according to the client side player position.
  /// </summary>
  /// <param name="clickPosition">Click position.</param>
  private void DoForceAttack(Vector3 clickPosition) {
    if(!HeroAttack()) {
      return;
    }

    if(currHero == null) {
      return;
    }

    if(m_mouseOverTarget != null) {
      Vector3 temp = new Vector3(m_mouseOverTarget.transform.position.x, currHero.transform.position.y, m_mouseOverTarget.transform.position.z);
      currHero.transform.LookAt(temp);
    }
    else {
      Vector3 tempPos = CameraUtil.GetMainCamera().WorldToScreenPoint(currHero.transform.position);
      float xDiff = clickPosition.x - tempPos.x;
      float yDiff = clickPosition.y - tempPos.y;      
      float angle = Mathf.Atan2(xDiff, yDiff) * Mathf.Rad2Deg + CameraUtil.GetMainCamera().transform.rotation.eulerAngles.y;
      currHero.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);
    }
  }

  /// <summary>
  /// Determines if we were targetting an enemy or trying to move to a location.
  /// </summary>
  /// <param name="clickPosition">Click position.</param>
  private void DoTargetOrMove(Vector3 clickPosition) {
    // First try to sphere cast for an enemy.
    GameObject enemy = SphereCastEnemy(clickPosition);
    if(enemy != null) {
      m_selectedTarget = enemy;
      return;
    }

    // Failed to find an enemy, try casting for an area to move to.
    Vector3 groundPoint;
    if(SphereCastGround(clickPosition, out groundPoint)) {
      if(HeroMoveTo(groundPoint)) {
        m_selectedTarget = null;
        ClearAttackTarget();
        ClearChaseTarget();
        InputUtil.ShowMoveIndicator(groundPoint);
      }
    }
  }

  /// <summary>
  /// Rasterizes a sphere from the screen position into the scene to find an enemy.
  /// </summary>
  /// <returns>The found enemy.</returns>
  /// <param name="screenPosition">Screen position.</param>
  private GameObject SphereCastEnemy(Vector2 screenPosition) {
    GameObject enemy = null;
    Ray ray = CameraUtil.GetMainCamera().ScreenPointToRay(screenPosition);
    LayerMask mask = LayerMask.GetMask("Guardians");    
    RaycastHit hit;
    if(Physics.SphereCast(ray, ENEMY_SPHERE_CAST_RADIUS, out hit, Mathf.Infinity, mask)) {
      if(hit.transform.gameObject.layer == 17) {
        enemy = hit.transform.gameObject;
      }
    }
    return enemy;
  }

  /// <summary>
  /// Rasterizes a sphere from the screen position into the scene to find a valid move position.
  /// </summary>
  /// <returns><c>true</c>, if ground was found and has a valid NavMesh position, <c>false</c> otherwise.</returns>
  /// <param name="screenPosition">Screen position.</param>
  /// <param name="worldPosition">The world position for the found ground.</param>
  private bool SphereCastGround(Vector2 screenPosition, out Vector3 worldPosition) {
    bool hitWalkable = false;
    worldPosition = Vector3.zero;

    Ray ray = CameraUtil.GetMainCamera().ScreenPointToRay(screenPosition);
    LayerMask mask = LayerMask.GetMask("Ground");    
    RaycastHit hit;
    if(Physics.SphereCast(ray, GROUND_SPHERE_CAST_RADIUS, out hit, Mathf.Infinity, mask)) {      
      // Sample the position to make sure it's on our nav mesh.
      int walkableLayerMask = 1 << NavMesh.GetAreaFromName("Walkable");
      NavMeshHit navHit;      
      if(NavMesh.SamplePosition(hit.point, out navHit, GROUND_SPHERE_CAST_RADIUS, walkableLayerMask)) {
        worldPosition = hit.point;
        hitWalkable = true;
      }
    }

    return hitWalkable;
  }

  /// <summary>
  /// Clears the attack target.
  /// </summary>
  private void ClearAttackTarget() {
    if(currHero != null) {
      Attack attack = currHero.GetComponent<Attack>();
      if(attack != null) {
        attack.Target = null;      
      }
    }
  }

  /// <summary>
  /// Clears the locomotion chase target.
  /// </summary>
  private void ClearChaseTarget() {
    if(currHero != null) {
      Locomotion loco = currHero.GetComponent<Locomotion>();
      if(loco != null) {
        loco.ChaseTarget = null;
      }
    }
  }
}
