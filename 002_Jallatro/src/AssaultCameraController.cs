/*
 * Keeps a camera trailing a living hero at a fixed diagonal offset, easing toward the target point
 * and turning to face the hero each LateUpdate. The distance along the offset direction is
 * MinimumNormalRange plus two extras. unitModifier grows when an off-screen attacker hits the hero
 * or when the hero's attack range is wider than the view. bounceRange is set to 10 when the hero
 * attacks and then decays. While the hero is missing, inactive or destroyed, the camera holds
 * still and searches for another. Damage events arrive through Messenger, subscribed in Start and
 * removed in OnDestroy.
 */
using UnityEngine;

public class AssaultCameraController : MonoBehaviour {

    public Vector3 DefaultOffset = new Vector3(-1.1f, .5f, -1.1f);
    public float MinimumNormalRange = 10f;
    public float NormalRotationSpeed = 4f;

    private float bounceRange;
    private GameObject m_hero;
    private float unitModifier;
    private float bounceDampen = 0.3f;
    bool isBooted = false;
    bool isDestroyed = false;

    private Vector3 velocity = Vector3.zero;

    // Use this for initialization
    void Start () {
        Messenger.AddListener<GameObject,GameObject>("DAMAGE_UNIT", UnitAttacked);
        FindLivingHero();
        InitializePositionAndRotation();
    }

     

    void OnDestroy()
    {
        Messenger.RemoveListener<GameObject,GameObject>("DAMAGE_UNIT", UnitAttacked);
        isDestroyed = true;
    }

    // Update is called once per frame
    void LateUpdate () {
        float delta = Time.deltaTime;
        UpdateCamera(delta);
    }

    void InitializePositionAndRotation()
    {
        // Normalizing makes DefaultOffset a pure direction, so distance comes only from the range
        // terms; UpdateCamera relies on it already being normalized.
        DefaultOffset.Normalize();

        if( m_hero )
        {
            Vector3 offset = DefaultOffset * ( MinimumNormalRange + unitModifier + bounceRange);
            
            Vector3 currentPosition = m_hero.transform.position;

            currentPosition += offset;

            // The first placement jumps straight to the target point, with no smoothing.
            transform.position = currentPosition;

            Vector3 direction = m_hero.transform.position - transform.position;
            
            Quaternion targetRotation = Quaternion.LookRotation(direction);
            
            transform.rotation = targetRotation;
        }
        else
        {
            Debug.LogWarning("Hero is null.");
        }
    }

    void UpdateCamera(float amount)
    {
        
        // The hero must carry a DestroyableObject. While no hero qualifies, the search is retried
        // every frame.
        if( m_hero == null || !m_hero.activeInHierarchy || m_hero.GetComponent<DestroyableObject>().destroyed )
        {
            FindLivingHero();
            return;
        }

        // Each frame removes a share of bounceRange proportional to frame time. At 60 fps (amount
        // about 0.0167) that is about 10% per frame, so a bounce of 10 falls to about 3.5 after
        // ten frames.
        bounceRange -= bounceRange * amount * 6f;
        bounceRange = Mathf.Clamp(bounceRange, 0f , bounceRange );

        bounceDampen += bounceDampen * amount * 4f;
        bounceDampen = Mathf.Clamp(bounceDampen, 0.15f, 1f );

        Vector3 offset = DefaultOffset * ( MinimumNormalRange + unitModifier + bounceRange);
        
        Vector3 currentPosition = m_hero.transform.position;

        currentPosition += offset;

        // The 0.03 s smoothing time keeps the camera close behind the target point; velocity
        // carries over between frames for SmoothDamp.
        transform.position = Vector3.SmoothDamp(transform.position , currentPosition, ref velocity, 0.03f);

        Vector3 direction = m_hero.transform.position - transform.position;
        
        Quaternion targetRotation = Quaternion.LookRotation(direction);
        
        // Above 1, Lerp clamps, so below 50 fps the camera snaps fully to the look rotation.
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, amount * 50f);

    }

    void FindLivingHero()
    {
        // Takes the first active, non-destroyed object on layer 16.
        System.Collections.Generic.List<GameObject> heroes = Jallatro.Utils.GameObjectUtil.FindGameObjectsWithLayer(16);
        for( int i = 0; i < heroes.Count; i++ )
        {
            GameObject hero = heroes[i];
            
            if( !hero.activeInHierarchy )
                continue;

            DestroyableObject destroyableComponent = hero.GetComponent<DestroyableObject>();

            
            if( destroyableComponent.destroyed )
                continue;

            m_hero = hero;

            // Attempt to check if we need a new offset modifier
            if( isBooted )
            {    
                CheckAttackRange();
            }

            if( !isBooted )
            {
                isBooted = true;
                Invoke("CheckAttackRange", 1f );
            }
            break;
        }
    }

    void UnitAttacked(GameObject target, GameObject attacker)
    {
    
        // Sometimes the camera controller is not destroyed even after leaving battle scene, this is just a temporary fix
        if( isDestroyed || attacker == null || target == null || m_hero == null )
            return;

        // Heroes are matched by name rather than by reference, so any object with the same name
        // counts.
        if(attacker.name.Equals(m_hero.name))
        {
            Bounce();
        }

        if(target.name.Equals(m_hero.name))
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(GetComponent<Camera>());
            // An attacker outside the view pushes the camera 8 units farther back, and one inside
            // it clears the extra distance. The attacker needs a Collider.
            if (!GeometryUtility.TestPlanesAABB(planes, attacker.GetComponent<Collider>().bounds))
            {
                unitModifier = 8;
            }
            else
            {
                unitModifier = 0;
            }
        }
    }

    void Bounce()
    {
        bounceDampen = 0f;
        bounceRange = 10f;
    }

    void CheckAttackRange()
    {
        UnitStats stats = m_hero.GetComponent<UnitStats>();

       
        if( stats != null )
        {
            float distanceToCamera = Vector3.Distance(this.transform.position , m_hero.transform.position);
            
            // The visible height at distance d is 2·d·tan(fov/2). For example, fov 60 and d 10
            // give about 11.55, and an aspect of 16/9 gives a width of about 20.5.
            float vFOV = ( 2f * distanceToCamera * Mathf.Tan(GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad)) ;
            float hFOV = vFOV * GetComponent<Camera>().aspect;

            float unitRadius = stats.BaseAttackRange * 2f;

            if( isBooted && hFOV < unitRadius )
            {
                
                float vFOV2 = unitRadius / GetComponent<Camera>().aspect;
                // This inverts the same formula to find the distance at which the attack diameter
                // just fills the width. For example, BaseAttackRange 15 gives 30, vFOV2 16.875 and
                // targetHeight about 14.6, which adds about 4.6 at distance 10.
                float targetHeight = (vFOV2 * 0.5f) /  Mathf.Tan(GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad);
               
                if( targetHeight > distanceToCamera )
                {
                    unitModifier += targetHeight - distanceToCamera;
                }

            }
            else
            {
                // When the range already fits, any extra distance is cleared, including one set by
                // UnitAttacked.
                unitModifier = 0;
            }

        }

    }
}
