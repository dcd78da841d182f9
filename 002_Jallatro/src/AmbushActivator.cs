/*
 * Sets off an ambush once, when a collider in the chosen layers enters this trigger, or when
 * ActivateAmbush is called directly. Activation triggers every spawn point, squad member spawn
 * point, squad rally point and barrier found in this object's children, or in its parent's
 * children if none are found. The spawned units are recorded, and after the staggered spawning has
 * finished, Update drops units that are gone or destroyed. When none remain, or when there are no
 * barriers, the ambush resolves by destroying this game object.
 */
using System.Collections.Generic;

using UnityEngine;

using Jallatro.Utils;

public class AmbushActivator : MonoBehaviour {
    /// <summary>
    /// Frames added between one spawn point and the next: with four spawn points the offsets are 0,
    /// 3, 6 and 9, and the counter ends at 12.
    /// </summary>
    private const int ACTIVATE_SPAWN_POINT_FRAME_INTERVAL = 3;

    // We can limit detection to a specific layer.
    public LayerMask LayerMask;
    
    // PlayMaker event that the ambush was triggered, useful for interaction with quest events.
    public string ActivatedEvent;
    
    private bool m_hasTriggered;
    public bool hasTriggered {
        get { return m_hasTriggered; }
    }
    
    private List<GameObject> m_spawnedEntities;

    // The frame by which every spawn point has turned its unit on.
    private int m_allSpawnedFrame;

    private void Start() {
        m_spawnedEntities = new List<GameObject>();
    }
    
    private void OnTriggerEnter(Collider other) {
        if (LayerUtil.IsInLayerMask(other.gameObject, LayerMask)) {
            // Handle Locking for Living Heroes Linked to activation logic
            if (other.gameObject.layer == 16) {
                // Objects on layer 16 only set off the ambush if SwapHero reports them as a living
                // hero; objects on other layers in the mask pass directly.
                bool IsHero = false;
                if (SwapHero.instance != null && SwapHero.instance.heroes != null) {
                    IsHero = SwapHero.instance.IsLivingHero(other.gameObject);
                }

                if (!IsHero) {
                    return;
                }
            }

            ActivateAmbush();
        }
    }

    public void MoveSpawnedEntities(Vector3 position) {
        foreach (GameObject spawnedEntity in m_spawnedEntities) {
            // Every recorded unit is moved to the same position.
            spawnedEntity.transform.position = position;
        }
    }

    public void ActivateAmbush() {
        // After the first activation this flag makes further calls do nothing.
        if (!m_hasTriggered) {
            ActivateSpawnPoints();
            ActivateSpawnSquadMemberPoints();
            ActivateRallySquadMemberPoints();
            ActivateBarriers();

            DispatchAmbushTriggeredEvent();

            m_hasTriggered = true;

            // Disabled collider just to not need to keep track of triggers during the group script.
            Collider collider = GetComponent<Collider>();
            if (collider != null) {
                collider.enabled = false;
            }
        }
    }

    private void ActivateSpawnPoints() {
        SpawnPoint[] spawnPoints = GetComponentsInChildren<SpawnPoint>();
        if (spawnPoints.Length == 0) {
            // This fallback needs the activator to have a parent transform.
            spawnPoints = transform.parent.gameObject.GetComponentsInChildren<SpawnPoint>();
        }

        int frameOffset = 0;
        bool hasBoss = false;

        // Trigger spawn events for all spawn points and keep track of the spawned units.
        foreach (SpawnPoint spawnPoint in spawnPoints) {
            if (spawnPoint.IsBoss) { hasBoss = true; }

            spawnPoint.TriggerAmbush(frameOffset);
            // Whatever spawnedUnit holds right after the call is recorded; null entries are later
            // dropped in Update.
            m_spawnedEntities.Add(spawnPoint.spawnedUnit);

            // Offset the spawning of the enemies to accomodate batch spawn rate.
            frameOffset += ACTIVATE_SPAWN_POINT_FRAME_INTERVAL;
        }
        // Continuing the four-point example, if this runs on frame 100, the list is not checked
        // until frame 113.
        m_allSpawnedFrame = Time.frameCount + frameOffset;
        
        if (hasBoss) {
            // The boss group lives on the game manager and is created there if it does not exist
            // yet.
            BossBattleEnemyGroup bossGroup = GameObjectUtil.GetOrCreateComponent<BossBattleEnemyGroup>(GameHelper.GetGameManager());
            bossGroup.Trigger();
        }
    }

    private void ActivateSpawnSquadMemberPoints() {
        SpawnSquadMemberPoint[] spawnPoints = GetComponentsInChildren<SpawnSquadMemberPoint>();
        if (spawnPoints.Length == 0) {
            spawnPoints = transform.parent.gameObject.GetComponentsInChildren<SpawnSquadMemberPoint>();
        }

        foreach (SpawnSquadMemberPoint spawnPoint in spawnPoints) {
            spawnPoint.TriggerSquadMemberSpawn();
        }
    }

    private void ActivateRallySquadMemberPoints() {
        RallySquadMemberPoint[] spawnPoints = GetComponentsInChildren<RallySquadMemberPoint>();
        if (spawnPoints.Length == 0) {
            spawnPoints = transform.parent.gameObject.GetComponentsInChildren<RallySquadMemberPoint>();
        }

        foreach (RallySquadMemberPoint spawnPoint in spawnPoints) {
            spawnPoint.TriggerSquadMemberRally();
        }
    }

    private void ActivateBarriers() {
        Barrier[] barriers = GetComponentsInChildren<Barrier>();
        if (barriers.Length == 0) {
            barriers = transform.parent.gameObject.GetComponentsInChildren<Barrier>();
        }

        if (barriers.Length == 0) {
            // With no barriers the ambush resolves at once; Unity delays Destroy until the end of
            // the frame, so the rest of ActivateAmbush still runs.
            ResolveAmbush();
        }

        foreach (Barrier barrier in barriers) {
            barrier.ActivateBarrier();
        }
    }

    private void DispatchAmbushTriggeredEvent() {
        if (!string.IsNullOrEmpty(ActivatedEvent)) {
            // The event goes out as a PlayMaker global event, and is also broadcast through
            // Messenger when that has a listener for it.
            PlayMakerUtil.SendGlobalEvent(ActivatedEvent);

            if (Messenger.HasListener(ActivatedEvent)) {
                Messenger.Broadcast(ActivatedEvent);
            }
        }
    }

    private void Update() {
        // Waits until the frame after every staggered spawn point has had its turn, so units that
        // have not appeared yet are not counted as gone.
        if (!m_hasTriggered || Time.frameCount <= m_allSpawnedFrame) {
            return;
        }

        // Check if we need to resolve the ambush.
        if (m_spawnedEntities.Count > 0) {
            // Goes backwards so that RemoveAt does not shift entries that still have to be
            // checked.
            for (var i = m_spawnedEntities.Count - 1; i >= 0; --i) {
                var entity = m_spawnedEntities[i];

                var destroyableObject = entity != null ? entity.GetComponent<DestroyableObject>() : null;

                // A unit counts as gone if it is null, inactive in the hierarchy, has no
                // DestroyableObject, or that component reports it destroyed.
                if (entity == null || !entity.activeInHierarchy || destroyableObject == null || (destroyableObject.destroyed)) {
                    m_spawnedEntities.RemoveAt(i);
                }
            }
        }

        if (m_spawnedEntities.Count == 0) {
            // This also resolves an ambush that recorded no units at all.
            ResolveAmbush();
        }
    }

    private void ResolveAmbush() {
        Destroy(gameObject);
    }
}
