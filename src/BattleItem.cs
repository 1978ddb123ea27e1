/*
 * Runs one combat participant (a unit or a building) on the client. It takes its stats and
 * authoritative health from server data, then picks targets and asks the shared BattleManager to
 * approve attacks. It turns approved attacks into a queue of shots fired one per hit interval.
 * Local health runs ahead of the server: pending shot damage is tracked on the defender, and each
 * server update is reconciled against it. Per-frame Update drives retargeting, turret aim, firing,
 * pending damage checks and the one-time death sequence.
 */
using Assets.lib.ConcurrentQueue;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class BattleItem : MonoBehaviour
{
    public enum ItemType
    {
        Building,
        Unit
    }

    public ItemType Type = ItemType.Unit;
    private float hitFrequency;
    private float attackRange;
    private float viewRange;
    private IBattleItemContainer container;
    public float Health { get { return health; } }
    public HealthBar HealthBar { get { return healthBar; } }
    public float ServerHealth { get { return serverHealth; } }
    public long Id { get { return id; } }
    public long LastAttackerUserId { get { return lastAttackerUserId; } }
    public IBattleItemContainer Container { get { return container; } }
    /// <summary>
    /// Damage per second, e.g. attackPower 30 with hitFrequency 1.5 s gives 20. hitFrequency is
    /// already in seconds here because SetData converts it.
    /// </summary>
    public float AttackPerSecound { get { return attackPower / this.hitFrequency; } }
    /// <summary>
    /// True for three seconds after the last Attack or ReceiveDefend call.
    /// </summary>
    public bool InBattle { get { return lastBattle > Time.realtimeSinceStartup - 3; } }
    public bool Defending { get { return lastDefend > Time.realtimeSinceStartup - 3; } }
    private IBattleObject battleObject;
    /// <summary>
    /// Stays at -1, which disables the periodic target check in Update, until SetData schedules the
    /// first check.
    /// </summary>
    private float nextCheck = -1;
    private float lastShot = float.MinValue;
    private float lastLookAt;
    private float lastAttack;
    private float lastBattle = float.MinValue;
    private float lastDefend = float.MinValue;
    private bool dataLoaded = false;
    public BattleItem CurrentTarget;
    public IBattleItemContainer PrefaredTargetContainer;
    private BattleItem lookTarget;
    private BattleItem skipTarget;
    public Transform myTurret;
    [SerializeField]
    private Bullet[] bullet;
    [SerializeField]
    private Transform[] weapons, muzzleFlash;

    public bool cascadingeffect;
    private long id, lastAttackerUserId;
    private float attackPower;

    public GameObject endExplosionP;

    public Transform dieExplosionP;

    public float turretArc = 0;
    private int maxHealth;
    private float health;
    private float serverHealth;
    private bool alive = true;
    /// <summary>
    /// Receivers of approved attacks, one entry per shot still to fire. Update drains it one shot
    /// per hit interval, and SetServerHealth counts these entries as pending damage.
    /// </summary>
    private ConcurrentQueue<BattleItem> attacks = new ConcurrentQueue<BattleItem>();
    /// <summary>
    /// Damage objects already fired at this item that have not landed yet. Other items add to it
    /// from fire, so every access is locked.
    /// </summary>
    private List<Damage> damages = new List<Damage>();
    private HealthBar healthBar;
    [SerializeField]
    private UnityEvent OnDie, OnInit, OnBulletEnter, OnBulletSpawn;



    void Start()
    {
        if (OnInit != null) OnInit.Invoke();
    }

    void Update()
    {
        // A locally owned item that has not attacked for hitFrequency plus 3 seconds drops its
        // target. It remembers that target in skipTarget, so the retarget inside ClearTarget tries
        // something else first.
        if (CurrentTarget != null && lastAttack < Time.realtimeSinceStartup - hitFrequency - 3 && Container.UserId == Root.I.UserId)
        {
            skipTarget = CurrentTarget;
            ClearTarget();
        }
        if (container != null && nextCheck >= 0 && nextCheck < Time.realtimeSinceStartup && serverHealth > 0)
        {
            bool check = false;
            if (container.UserId == Root.I.UserId)
            {
                // Random.Range with int bounds returns an int and the division is integer, so 100
                // to 299 divided by 100 gives a 1 or 2 second delay.
                nextCheck = Time.realtimeSinceStartup + UnityEngine.Random.Range(100, 300) / 100;
                check = true;
            }
            else
            {
                // Same integer arithmetic: 3000 to 19999 divided by 1000 gives 3 to 19 seconds.
                nextCheck = Time.realtimeSinceStartup + UnityEngine.Random.Range(3000, 20000) / 1000;
                check = true;
                // This return leaves the whole Update. On these check frames, units owned by other
                // users skip turret aim, firing, damage checks and death handling for that frame.
                if (Type == ItemType.Unit)
                    return;
            }
            if (check)
            {
                if (!isAttackable(CurrentTarget))
                {
                    autoAttack();
                }
            }
        }
        if (myTurret != null)
        {
            // The turret returns to its rest rotation once no shot has been fired for hitFrequency
            // plus 3 seconds.
            if (lastLookAt < Time.realtimeSinceStartup - hitFrequency - 3)
            {
                lookTarget = null;
            }
            if (lookTarget != null)
            {
                myTurret.rotation = Quaternion.Slerp(myTurret.rotation, Quaternion.LookRotation(lookTarget.transform.position - myTurret.transform.position), Time.deltaTime * 4);
            }
            else
            {
                myTurret.localRotation = Quaternion.Slerp(myTurret.localRotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 4);
            }
        }
        // At most one queued shot starts per hit interval. The fire coroutine sets lastShot again
        // as soon as it runs.
        if (this.lastShot < Time.realtimeSinceStartup - hitFrequency && attacks.Count > 0)
        {
            var item = attacks.Dequeue();
            if (item != null)
            {
                StartCoroutine(fire(item));
            }
        }
        lock (damages)
        {
            if (damages.Count > 0)
            {
                foreach (var dmg in damages.ToArray())
                {
                    dmg.Check();
                }
            }
        }
        // The alive flag makes die run once per drop below 1 health. dataLoaded blocks death
        // before the first server data arrives, and recovering health re-arms it.
        if (health < 1)
        {
            if (this.alive && dataLoaded)
            {
                this.alive = false;
                this.die();
            }
        }
        else this.alive = true;
    }

    /// <summary>
    /// Tries the preferred container's next target first, unless it was just skipped. Otherwise it
    /// asks BattleManager for the nearest candidate, excluding skipTarget. If that finds nothing,
    /// it clears skipTarget and searches again, so the skipped target can be chosen after all.
    /// </summary>
    private void autoAttack()
    {
        if (this == null || ServerHealth <= 0)
            return;

        lastAttack = Time.realtimeSinceStartup;
        BattleItem target = null;
        if (PrefaredTargetContainer != null)
        {
            target = PrefaredTargetContainer.NextTarget();
        }
        if (isAttackable(target) && target != skipTarget)
        {
            requestAttack(target);
            return;
        }
        target = Root.I.Game.BattleManager.FindTarget(Container.transform.position, attackRange, Container.FractionId, skipTarget);
        if (target == null)
        {
            skipTarget = null;
            target = Root.I.Game.BattleManager.FindTarget(Container.transform.position, attackRange, Container.FractionId, skipTarget);
        }
        requestAttack(target);
    }

    public void SetMaxHealth()
    {
        SetServerHealth(maxHealth);
    }

    private void requestAttack(BattleItem target)
    {
        // Ignores an empty result, the current target, allies, and a target or attacker the server
        // already reports dead. Only then does it record the target and forward the request.
        if (target == null || target == CurrentTarget || target.Container.FractionId == Container.FractionId || target.ServerHealth <= 0 || ServerHealth <= 0)
            return;

        this.CurrentTarget = target;
        Root.I.Game.BattleManager.RequestAttack(this, target);
    }

    private bool isAttackable(BattleItem target)
    {
        // Uses local, predicted Health rather than ServerHealth. Range is measured between the two
        // containers' positions, not the items' own positions.
        return
        !(
        target == null
        || target.Health <= 0
        || target.Container == null
        || Container == null
        || target.Container.FractionId == Container.FractionId
        || Vector3.Distance(target.Container.transform.position, Container.transform.position) > attackRange);
    }

    private void die()
    {
        if (this == null)
            return;

        // This item's queued shots will never fire. For each distinct receiver, calling
        // SetServerHealth with its own ServerHealth recomputes its local health now that those
        // shots no longer count as pending damage.
        lock (attacks)
        {
            if (attacks.Count > 0)
            {
                var distinct = attacks.CopyToArray().Distinct();
                attacks.Clear();
                foreach (var a in distinct)
                {
                    a.SetServerHealth(a.ServerHealth);
                }
            }
        }
        if (Root.I.Game.FogOfWarManager.Check(Container.FogOfWarItem))
        {
            Instantiate(this.dieExplosionP, transform.position, transform.rotation);
        }
        if (OnDie != null) OnDie.Invoke();
        this.battleObject.Die();
        // Clears this item as the look target of any registered item, so their turrets stop
        // tracking it.
        foreach (var a in Root.I.Game.BattleManager.Items.Where(a => a.lookTarget == this).ToArray())
        {
            a.lookTarget = null;
        }
    }

    public void Kill()
    {
        if (this == null)
            return;

        SetServerHealth(0);
    }

    public void ApplyDamage(Damage dmg)
    {
        if (this == null || dmg.Value <= 0)
            return;

        // A landed shot is removed from the pending list before it reduces local health, so
        // SetServerHealth never counts it twice.
        lock (damages)
        {
            if (damages.Contains(dmg))
                damages.Remove(dmg);
        }
        health -= dmg.Value;
        setHealthbarValue(health);
    }

    IEnumerator fire(BattleItem defender)
    {
        if (this != null)
        {
            this.CurrentTarget = defender;
            this.lastShot = Time.realtimeSinceStartup;
            int weaponCount = weapons.Length;
            // Registers the shot damage on the defender before any bullet spawns. From here on
            // SetServerHealth counts it as pending instead of as a queued attack.
            Damage[] shotDamages = new Damage[0];
            if (cascadingeffect)
            {
                // With cascadingeffect, attack power is split evenly across weapons, e.g. 30 over
                // 3 weapons gives 10 each. Shots are then spaced hitFrequency / weaponCount apart,
                // 0.5 s for a 1.5 s interval.
                shotDamages = new Damage[weaponCount];
                for (var i = 0; i < weaponCount; i++)
                {
                    shotDamages[i] = new Damage(defender, attackPower / weaponCount, Vector3.Distance(transform.position, defender.transform.position) * bullet[i].linearspeed * 2);
                    lock (defender.damages)
                    {
                        defender.damages.Add(shotDamages[i]);
                    }
                }
            }
            else
            {
                shotDamages = new[] { new Damage(defender, attackPower, Vector3.Distance(transform.position, defender.transform.position) * bullet[0].linearspeed * 2) };
                lock (defender.damages)
                {
                    defender.damages.Add(shotDamages[0]);
                }
            }
            if (defender != null && myTurret != null)
            {
                if (cascadingeffect)
                {
                    var weaponFrequency = hitFrequency / weaponCount;
                    for (var i = 0; i < weaponCount; i++)
                    {
                        fireWeapon(defender, i, shotDamages[i]);
                        yield return new WaitForSeconds(weaponFrequency);
                    }
                }
                else
                {
                    // Without cascadingeffect, every weapon fires at once and all bullets carry
                    // the same single Damage object holding the full attack power.
                    for (var i = 0; i < weaponCount; i++)
                    {
                        fireWeapon(defender, i, shotDamages[0]);
                    }
                }
            }
        }
    }

    private void fireWeapon(BattleItem defender, int weapon, Damage damage)
    {
        if (this == null)
            return;

        // Stops quietly if the weapon index has no matching bullet prefab or muzzle transform.
        if (myTurret == null || defender == null || bullet.Length <= weapon || weapons.Length <= weapon)
            return;
        if (muzzleFlash != null && muzzleFlash.Length > weapon)
        {
            GameObject flash = Instantiate(muzzleFlash[weapon].gameObject);
            flash.transform.localScale = Vector3.one;
            flash.transform.rotation = weapons[weapon].transform.rotation;
            flash.transform.position = weapons[weapon].transform.position;
        }
        var bul = Instantiate(bullet[weapon]);
        bul.transform.position = weapons[weapon].position;
        // Keeps the bullet from colliding with the item that fired it.
        Physics.IgnoreCollision(bul.GetComponent<Collider>(), this.GetComponent<Collider>());
        bul.transform.LookAt(defender.transform.position);
        if (this.transform.position.z > 0)
        {
            bul.transform.right *= -1;
        }
        if (OnBulletSpawn != null) OnBulletSpawn.Invoke();
        bul.Target = defender;
        bul.StartPosition = weapons[weapon].position;
        bul.arc = turretArc * 0.01f;
        bul.Damage = damage;
        // Records the owning user of this attacker on the defender. The turret aim in Update also
        // follows the defender from here.
        defender.lastAttackerUserId = this.battleObject.UserId;
        lookTarget = defender;
        lastLookAt = Time.realtimeSinceStartup;
    }

    private void arcChanger(float arc)
    {
        if (this == null)
            return;

        // The arc is limited to 0 to 90 degrees. Each direct child of the turret is pitched up by
        // setting its x Euler angle to the negated arc, and bullets receive the arc scaled by
        // 0.01.
        arc = Mathf.Clamp(arc, 0, 90);
        turretArc = arc;
        if (myTurret != null)
        {
            foreach (Transform weapon in myTurret)
            {
                Vector3 euler = weapon.eulerAngles;
                euler.x = -arc;
                weapon.eulerAngles = euler;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (this == null)
            return;

        Bullet bullet = other.GetComponent<Bullet>();
        // Only bullets aimed at this item count, and each one only once, thanks to the Received
        // flag. The impact effect spawns only where fog of war shows this container, and it is
        // destroyed after 2.25 seconds.
        if (bullet != null && bullet.Target == this && !bullet.Received)
        {
            bullet.Received = true;

            if (OnBulletEnter != null) OnBulletEnter.Invoke();

            if (endExplosionP != null && Root.I.Game.FogOfWarManager.Check(this.Container.FogOfWarItem))
            {
                GameObject explosion = Instantiate(endExplosionP);
                Vector3 pos = other.transform.position;

                explosion.transform.position = pos;
                explosion.transform.rotation = Quaternion.Inverse(other.transform.rotation);
                Destroy(explosion, 2.25f);
            }
        }
    }

    private void setHealthbarValue(float value)
    {
        if (this == null)
            return;

        // The health bar is created the first time health drops below maximum. A fog-of-war
        // refresh on the container follows its creation.
        if (value < maxHealth && healthBar == null)
        {
            healthBar = Helper.Init<HealthBar>("HealthBar", transform);
            healthBar.MaxValue = maxHealth;
            healthBar.transform.localPosition = Vector3.zero;
            if (container != null)
                container.FogOfWarItem.ForceUpdate();
        }
        if (healthBar != null)
        {
            healthBar.Value = value;
        }
    }

    public void SetData(JSONNode data, IBattleItemContainer container, IBattleObject battleObject)
    {
        if (this == null)
            return;

        // The alive flag is set from server health only on the first load. An item that arrives
        // already dead does not play its death sequence.
        if (!dataLoaded)
        {
            alive = data["health"].AsFloat > 0;
            dataLoaded = true;
        }
        id = data["id"].AsLong;
        maxHealth = data["maxhealth"].AsInt;
        attackPower = data["attackPower"].AsFloat;
        // The server sends the interval in milliseconds, e.g. 1500 becomes 1.5 seconds.
        hitFrequency = data["hitFrequency"].AsFloat / 1000f;
        attackRange = data["attackRange"].AsFloat;
        viewRange = data["viewRange"].AsFloat;
        SetServerHealth(data["health"].AsFloat);

        // Target-lost messages from the backend for this id route to clearTarget, under the
        // building or unit event name matching Type.
        Root.I.Game.BattleManager.Register(this);
        if (Type == ItemType.Building)
        {
            Root.I.Backend.OnId("BuildingTargetLost", clearTarget, id, "temporary");
        }
        else if (Type == ItemType.Unit)
        {
            Root.I.Backend.OnId("UnitTargetLost", clearTarget, id, "temporary");
        }
        this.container = container;
        this.battleObject = battleObject;

        arcChanger(turretArc);
        // The first automatic target check happens five seconds after data arrives.
        nextCheck = Time.realtimeSinceStartup + 5;
    }

    public void Attack(BattleItem receiver, int shots)
    {
        if (this == null)
            return;

        lastBattle = Time.realtimeSinceStartup;
        // Shots are queued only when fog of war shows either the attacker's or the receiver's
        // container. Otherwise the call just marks the item as in battle.
        if (Root.I.Game.FogOfWarManager.Check(Container.FogOfWarItem) || Root.I.Game.FogOfWarManager.Check(receiver.Container.FogOfWarItem))
        {
            if (myTurret == null || receiver == null || receiver == this)
            {
                ClearTarget();
                return;
            }
            if (health > 0)
            {
                if (shots > 0) lastAttack = Time.realtimeSinceStartup;

                for (var i = 0; i < shots; i++)
                {
                    attacks.Enqueue(receiver);
                }

                // A minimap marker prefab is chosen by appending the fraction id to the name.
                GameObject circle = Helper.Init("minimap_cycle_f" + container.FractionId);
                if (circle != null)
                {
                    circle.transform.position = transform.position;
                }
            }
        }
    }

    public void SetServerHealth(float health)
    {
        if (this == null)
            return;

        // Pending damage is the sum of fired-but-unlanded Damage values plus, for every registered
        // item, its queued shots at this item times its attack power.
        var damageValue = 0f;
        lock (damages)
        {
            damageValue = damages.Sum(a => a.Value);
        }
        damageValue += Root.I.Game.BattleManager.Items.Sum(a => a.attacks.CountWhere(b => b == this) * a.attackPower);
        // Local health becomes server health plus pending damage, so it reaches the server value
        // once pending shots land. Example: local 80, pending 20, server 70 gives oldHealth 60 and
        // new health 80 + 10 = 90.
        var oldHealth = this.health - damageValue;
        this.health += health - oldHealth;
        serverHealth = health;
        setHealthbarValue(this.health);
    }

    public void ReceiveDefend(float health)
    {
        SetServerHealth(health);
        lastBattle = Time.realtimeSinceStartup;
        lastDefend = Time.realtimeSinceStartup;
    }

    public void ClearTarget()
    {
        // The target is cleared before the destroyed-object check. A locally owned item then
        // immediately picks a new target.
        CurrentTarget = null;
        if (this == null)
            return;

        if (container.UserId == Root.I.UserId)
        {
            autoAttack();
        }
    }

    private void clearTarget(JSONNode data)
    {
        ClearTarget();
    }


}
