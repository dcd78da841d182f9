using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A battle's rules as DamageInfo, DamageResult and Locomotion carry them. Hits reach the game's own entries: the
// trigger message that Unity's physics sends when a weapon, arrow or blast collider enters a unit (the physics stand-in
// reports no contacts, so the test sends it), the attack animation's firing event, the health potion's broadcast.
// Results are read where the game reads them: the weapon's hit callback, the units' DestroyableObject and UnitStats.
public class BattleTests : TestBoot
{
    // A unit as the battle finds it: UnitStats, DestroyableObject and Attack on a collider on its layer, and an
    // embedded melee Weapon (with its trigger collider) in a child.
    static GameObject Unit(string name, int layer, int targetLayer, float damage, float hitPoints, float armor = 0f)
    {
        var go = new GameObject(name) { layer = layer };
        go.AddComponent<BoxCollider>();
        var stats = go.AddComponent<UnitStats>();
        stats.BaseAttackDamage = damage;
        stats.BaseHitPoints = hitPoints;
        stats.BaseArmor = armor;
        stats.BaseAttackRange = 1f;
        stats.BaseMoveSpeed = 3f;
        stats.UnitSize = 1;
        go.AddComponent<DestroyableObject>();
        go.AddComponent<Attack>().TargetMask = 1 << targetLayer;
        var sword = new GameObject(name + "Sword") { layer = Layers.WEAPONS };
        sword.transform.SetParent(go.transform, false);
        sword.AddComponent<BoxCollider>().isTrigger = true;
        var weapon = sword.AddComponent<Weapon>();
        weapon.flags = Weapon.WeaponFlags.Melee;
        weapon.Embedded = true;
        return go;
    }

    // The attacker's sword enters the defender's collider, as the physics engine reports it; the DamageResult is the
    // one the weapon's hit callback receives (null when the hit was refused).
    static DamageResult Swing(GameObject attacker, GameObject defender)
    {
        var weapon = attacker.GetComponentInChildren<Weapon>();
        DamageResult result = null;
        Weapon.WeaponHitCallback grab = (w, r) => result = r;
        weapon.HitCallback += grab;
        Engine.Do(() => defender.SendMessage("OnTriggerEnter", weapon.GetComponent<Collider>()));
        weapon.HitCallback -= grab;
        return result;
    }

    static int Health(GameObject unit) => unit.GetComponent<DestroyableObject>().CurrentHealth;

    [Fact]
    public void SwordHitsThroughArmorAndKillsAtZeroHealth()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 64f, armor: 50f);
        Engine.Step();
        hero.GetComponent<Attack>().Target = guard;

        // armor 50 against a level-1 attacker: 50 / (50 + 150 + 50) = 20% off 40
        var first = Swing(hero, guard);
        Assert.True(first.isHit && first.isDamaged && !first.isKilled);
        Assert.Equal(32, first.appliedDamage);
        Assert.Equal(guard, first.defender);
        Assert.Equal(32, Health(guard));

        var second = Swing(hero, guard);
        Assert.True(second.isKilled);
        Assert.Equal(0, Health(guard));
        Assert.True(guard.GetComponent<DestroyableObject>().destroyed);
        Assert.Null(hero.GetComponent<Attack>().Target);

        Engine.Run(200);   // the body lies for DelayBeforeDeathTween (6 s), then goes
        Assert.True(guard == null);
    }

    [Fact]
    public void DeadTargetTakesNoMoreHits()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 40f);
        Engine.Step();
        Assert.True(Swing(hero, guard).isKilled);

        Assert.Null(Swing(hero, guard));
        Assert.Null(guard.GetComponent<DestroyableObject>().Attacked(new DamageInfo(null, -20f)));
        Assert.Equal(0, Health(guard));
    }

    [Fact]
    public void HealthPotionHealsHeroesHalfTheirMaxUpToFull()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 70f, hitPoints: 100f);
        Engine.Step();
        Swing(guard, hero);
        Swing(guard, hero);
        Assert.Equal(60, Health(hero));

        Engine.Do(() => Messenger.Broadcast("HEALTH_POTION_COLLECTED"));
        Assert.Equal(160, Health(hero));
        Engine.Do(() => Messenger.Broadcast("HEALTH_POTION_COLLECTED"));
        Assert.Equal(200, Health(hero));
    }

    [Fact]
    public void CriticalStrikeDoublesTheHitAndAHerosShakesTheScreen()
    {
        var game = new GameObject("GameManager") { tag = "game_manager" };
        var gameFsm = game.AddComponent<PlayMakerFSM>();
        gameFsm.FsmName = PlayMakerFsmName.GAME;
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 30f, hitPoints: 100f);
        hero.GetComponent<UnitStats>().BaseCritChance = 1f;
        guard.GetComponent<UnitStats>().BaseCritChance = 1f;
        Engine.Step();

        Assert.Equal(60, Swing(guard, hero).appliedDamage);
        Assert.DoesNotContain("EXPLOSION", gameFsm.Fsm.EventLog);
        Assert.Equal(80, Swing(hero, guard).appliedDamage);
        Assert.Equal(20, Health(guard));
        Assert.Contains("EXPLOSION", gameFsm.Fsm.EventLog);
    }

    [Fact]
    public void LifeStealHealsTheAttackerByItsShareOfTheDamage()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        hero.GetComponent<UnitStats>().BaseLifeSteal = 0.5f;
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 100f, hitPoints: 100f);
        Engine.Step();
        Swing(guard, hero);
        Assert.Equal(100, Health(hero));

        Swing(hero, guard);
        Assert.Equal(60, Health(guard));
        Assert.Equal(120, Health(hero));
    }

    [Fact]
    public void MoveToWalksAtMoveSpeedAndStopsAtTheGoal()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var locomotion = hero.AddComponent<Locomotion>();
        Engine.Step();

        var goal = new Vector3(6f, 0f, 0f);
        locomotion.MoveTo(goal);
        Assert.True(locomotion.IsMoving());
        Engine.Run(30);   // 1 s at 3 units/s
        Assert.True(locomotion.IsMoving());
        Assert.Equal(3f, hero.transform.position.x, 3);
        Assert.Equal(1f, hero.transform.forward.x, 3);

        Engine.Run(31);
        Assert.False(locomotion.IsMoving());
        Assert.InRange(Vector3.Distance(goal, hero.transform.position), 0f, 0.001f);
        Engine.Run(10);
        Assert.InRange(Vector3.Distance(goal, hero.transform.position), 0f, 0.001f);
    }

    [Fact]
    public void HitsEarnTheAttackerSpellPointsUnlessItIsCasting()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 10f, hitPoints: 200f);
        var stats = hero.GetComponent<UnitStats>();
        stats.BaseSpellPoints = 10;
        stats.SpellPointsReceivedPerSuccessfulHit = 3;
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 100f);
        Engine.Step();

        Swing(hero, guard);
        Assert.Equal(3, stats.SpellPoints);
        stats.isExecutingActiveAbility = true;
        Swing(hero, guard);
        Assert.Equal(3, stats.SpellPoints);
    }

    [Fact]
    public void ChaseHaltsInAttackRangeAndEndsWhenTheTargetDies()
    {
        var hero = Unit("Hero", Layers.HEROES, Layers.GUARDIANS, damage: 100f, hitPoints: 200f);
        hero.GetComponent<Attack>().skipSphereCheckBeforeAttacking = true;   // the physics stand-in has no line of sight
        var locomotion = hero.AddComponent<Locomotion>();
        var guard = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 100f);
        guard.transform.position = new Vector3(0f, 0f, 10f);
        Engine.Step();

        locomotion.ChaseTarget = guard;
        Engine.Run(150);
        // attack range 1 * 0.8 plus the mean unit size 1
        float distance = Vector3.Distance(hero.transform.position, guard.transform.position);
        Assert.InRange(distance, 1.7f, 1.8f);
        Assert.False(locomotion.IsMoving());
        Assert.Equal(guard, locomotion.ChaseTarget);

        Swing(hero, guard);
        Engine.Step();
        Assert.Null(locomotion.ChaseTarget);
    }

    [Fact]
    public void ArrowSplashHitsOnlyTheArchersTargetLayers()
    {
        var archer = Unit("Archer", Layers.HEROES, Layers.GUARDIANS, damage: 40f, hitPoints: 200f);
        var bow = archer.GetComponentInChildren<Weapon>();
        bow.flags = Weapon.WeaponFlags.Ranged;
        bow.projectilePrefab = Resources.Load<GameObject>("battle/Arrow");
        Object.DestroyImmediate(bow.GetComponent<Collider>());
        var ally = Unit("Ally", Layers.HEROES, Layers.GUARDIANS, damage: 10f, hitPoints: 100f);
        var target = Unit("Guard", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 100f);
        var neighbour = Unit("Guard2", Layers.GUARDIANS, Layers.HEROES, damage: 10f, hitPoints: 100f);
        foreach (var unit in new[] { ally, target, neighbour }) unit.transform.position = new Vector3(0f, 0f, 5f);
        Engine.Step();
        Engine.Do(() => UltraSoundManager.instance.Initialize());   // as the start does; the firing plays a sound
        archer.GetComponent<Attack>().Target = target;

        Engine.Do(() => archer.GetComponent<Attack>().DamageEnemy());   // the attack animation's firing event
        var arrow = Object.FindObjectOfType<Projectile>();
        arrow.transform.position = target.transform.position + Vector3.up;   // where its flight meets the units
        Engine.Do(() => arrow.gameObject.SendMessage("OnTriggerEnter", ally.GetComponent<Collider>()));
        Engine.Do(() => arrow.gameObject.SendMessage("OnTriggerEnter", target.GetComponent<Collider>()));
        Assert.Equal(100, Health(ally));
        Assert.Equal(60, Health(target));

        Engine.Step();
        var blast = Object.FindObjectOfType<Explosive>().GetComponent<Collider>();
        foreach (var unit in new[] { ally, target, neighbour })
            Engine.Do(() => unit.SendMessage("OnTriggerEnter", blast));
        Assert.Equal(87, Health(neighbour));   // half the arrow's 40, less a third at 1 from the blast's centre (radius 3)
        Assert.Equal(100, Health(ally));
        Assert.Equal(60, Health(target));
    }
}
