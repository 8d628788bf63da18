/*
 * Drives one enemy character in a Unity scene. Awake caches its components and scales NavMeshAgent
 * movement by the difficulty speed ratio. Start builds a footprint pool and resets the character
 * through InitNPC, which fills the waypoint table and creates the NPCActionCtrl that steers it.
 * Each Update applies the configured start state once, then runs the timed death effects: a
 * delayed ragdoll, a corpse timer, a sink-into-the-ground tween that ends in deletion or rebirth,
 * and a grow-back tween after rebirth. Arrow hits arrive through ReciveEventOnTriggerEnter. Agent
 * and animator speeds are kept unscaled and multiplied by the game speed, so pauses and game-speed
 * changes can restore them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Awake needs a Transform, Animator and NavMeshAgent on this GameObject, plus assigned head, blood
/// and black-blood objects. It also needs a child LineOfSight. A Big look type also needs a
/// HornCtrl on _lookTypeEffect.
/// </summary>
public class NPCCtrl : MonoBehaviour
{
    /// <summary>
    /// Sizes the waypoint table before InitAIInfo fills it. There are two fixed slots, start at
    /// index 0 and end at index 1, then one slot per extra position. With three extra positions,
    /// the array has 5 entries.
    /// </summary>
    private void Awake()
    {
        if (this._exPositionArr == null)
        {
            this._arrTargetPointInfo = new stTargetPointInfo[2];
        }
        else
        {
            this._arrTargetPointInfo = new stTargetPointInfo[2 + this._exPositionArr.Length];
        }

        // _mobRenderer is only set when a body model exists; SetGold checks the same condition
        // before using it.
        if (this._bodyModel != null)
        {
            this._mobRenderer = this._bodyModel.GetComponent<SkinnedMeshRenderer>();
        }

        this._npcTr = base.gameObject.GetComponent<Transform>();
        this._animator = base.gameObject.GetComponent<Animator>();
        this._nvAgent = base.gameObject.GetComponent<NavMeshAgent>();
        // The multiplication happens once per instance because Awake runs once. With a ratio of
        // 1.2, an agent speed of 3.5 becomes 4.2 and the default chase speed of 2 becomes 2.4.
        // Defence-mode setup later overwrites _chaseSpeed with its own value.
        if (!this._isOriginSpeed)
        {
            this._chaseSpeed *= DataMgr.Instance.GetDifficultySpeedRatio();
            this._nvAgent.speed *= DataMgr.Instance.GetDifficultySpeedRatio();
            this._nvAgent.angularSpeed *= DataMgr.Instance.GetDifficultySpeedRatio();
            this._nvAgent.velocity *= DataMgr.Instance.GetDifficultySpeedRatio();
            this._nvAgent.acceleration *= DataMgr.Instance.GetDifficultySpeedRatio();
        }
        // Snapshots the difficulty-scaled agent values as the unscaled "pure" values.
        // ChangeGameSpeed and the SetNVAgent setters multiply these by the game speed, so they
        // must be taken after the difficulty scaling above.
        this._nvAgentPureInfo.speed = this._nvAgent.speed;
        this._nvAgentPureInfo.angularSpeed = this._nvAgent.angularSpeed;
        this._nvAgentPureInfo.velocity = this._nvAgent.velocity;
        this._nvAgentPureInfo.acceleration = this._nvAgent.acceleration;
        // Collects every rigidbody in the hierarchy; SetRagdoll, InitRbody and the death handlers
        // all loop over this array.
        this._rbody = base.GetComponentsInChildren<Rigidbody>();
        this._headRbody = this._headModel.GetComponent<Rigidbody>();
        // Packs the head rigidbody's mass, drag and angularDrag into x, y and z so InitRbody can
        // restore them after SetHeadRbodyHevy raises them.
        this._firstHeadRbodyInfo = new Vector3(this._headRbody.mass, this._headRbody.drag, this._headRbody.angularDrag);
        this._lineOfSight = base.GetComponentInChildren<LineOfSight>();
        this._bloodEffectPS = this._bloodEffect.GetComponentInChildren<ParticleSystem>();
        this._bloodEffectDirectionPS = this._bloodEffectDirection.GetComponent<ParticleSystem>();
        this._blackBloodPS = this._blackBlood.GetComponent<ParticleSystem>();
        // Remembers where the black blood sits under the head. CreateBloodEffect reparents it into
        // the world, and ResetNPCDeadEffect puts it back here.
        this._blackBloodFirstPosition = this._blackBlood.transform.localPosition;
        // Big requires _lookTypeEffect to carry a HornCtrl. Leader caches every Transform under
        // the effect, including its root, for SetLookTypeEffectScale. The other look types cache
        // nothing.
        switch (this._npcLookType)
        {
        case NPCCtrl.NPCLookType.Big:
            this._hornCtrl = this._lookTypeEffect.GetComponent<HornCtrl>();
            break;
        case NPCCtrl.NPCLookType.Leader:
            if (this._lookTypeEffect != null)
            {
                this._looktypeEffectTR = this._lookTypeEffect.GetComponentsInChildren<Transform>();
            }
            break;
        }
        // _headArrowsCtrl is a struct field, so Init is called on the field itself and the array
        // it creates stays with this instance.
        this._headArrowsCtrl.Init();
    }

    /// <summary>
    /// The footprint pool is built first because InitFootMakrPool reads the start state, awake
    /// pattern and patrol points as configured, before InitNPC moves the NPC.
    /// </summary>
    private void Start()
    {
        this.InitFootMakrPool();
        this.InitNPC();
    }

    /// <summary>
    /// Debuff counters are indexed by the SpecialEffectType value cast to int; all 13 slots go back
    /// to zero.
    /// </summary>
    public void InitDebufList()
    {
        for (int i = 0; i < this._debufStateInfoArr.Length; i++)
        {
            this._debufStateInfoArr[i] = 0;
        }
    }

    public int GetDebufState(SpecialEffectType effectType)
    {
        return this._debufStateInfoArr[(int)effectType];
    }

    /// <summary>
    /// Adds add, which may be negative, to the counter for that effect. DontMoveArea also sets the
    /// agent to 0.3 through SetNVAgentSpeed, whatever the sign of add. That replaces the pure speed
    /// too, so later game-speed changes keep the 0.3.
    /// </summary>
    public void SetDebufState(SpecialEffectType effectType, int add)
    {
        this._debufStateInfoArr[(int)effectType] += add;
        if (effectType == SpecialEffectType.DontMoveArea)
        {
            this.SetNVAgentSpeed(0.3f);
        }
    }

    /// <summary>
    /// On difficulty 0 this returns the 1.5 easy head scale, otherwise 1. The head's visual scale,
    /// the head throw force and the extra corpse head mass all use it.
    /// </summary>
    public float GetHeadScale()
    {
        if (DataMgr.Instance.GetCurrentDifficulty() == 0)
        {
            return NPCCtrl._easyHeadScale;
        }
        return 1f;
    }

    /// <summary>
    /// Only difficulty 0 changes the head here. ResetNPCDeadEffect applies GetHeadScale on every
    /// difficulty.
    /// </summary>
    public void SetHeadScale()
    {
        if (DataMgr.Instance.GetCurrentDifficulty() == 0)
        {
            this._headModel.transform.localScale = Vector3.one * this.GetHeadScale();
        }
    }

    public void SetUnderCollider(GameObject obj)
    {
        this._underCollider = obj;
    }

    /// <summary>
    /// Full reset used when the scene starts. It clears debuffs, death and casting state, and
    /// re-enables the agent. It then picks the sight state, turns off the ragdoll, rebuilds
    /// waypoints and the action controller, and re-arms the start state for the next Update.
    /// </summary>
    public void InitNPC()
    {
        this.InitDebufList();
        this._deadID = -1;
        this._nowRebirth = false;
        this._nowCasting = false;
        this._spellTargetInfo.targetID = -1;
        this._nvAgent.enabled = true;
        this._bNVAgentStop = false;
        // A sleeping NPC starts with its sight object switched off. So does one whose _viewSight
        // is false.
        if (this._startState == NPCCtrl.NPCState.Sleep)
        {
            this.SetActivLineOfSight(false);
        }
        else if (this._viewSight)
        {
            // NPCSense values run None 0, Sight 1, Hearing 2, SightAndHearing 3. The mask is
            // non-zero for Sight and SightAndHearing, which start Idle. Hearing-only NPCs start
            // Suspicious.
            if ((this._npcSense & NPCCtrl.NPCSense.Sight) != NPCCtrl.NPCSense.None)
            {
                this._lineOfSight.SetStatus(LineOfSight.Status.Idle);
            }
            else
            {
                this._lineOfSight.SetStatus(LineOfSight.Status.Suspicious);
            }
        }
        else
        {
            this.SetActivLineOfSight(false);
        }
        // Making every rigidbody kinematic hands the body back to the animator.
        this.SetRagdoll(false);
        this.LoadAttributeTable();
        this.InitAIInfo();
        this._damagePause = 0f;
        // Clearing this flag makes the next Update run SetStartState for the configured start
        // state.
        this._startStateSet = false;
        this._afterDeadDown._isChanging = false;
        this._rebirthComplete._isChanging = false;
        // In Story mode, ground blood is set to keep its size, and the NPC subscribes to
        // game-speed changes. Defence mode subscribes in InitDefenceModeNPC, and DeleteMob
        // unsubscribes.
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            this.InitForeverBloodEffect(true);
            InGameMgr.instance.AddNoticeChangeGameSpeed(new InGameMgr.NoticeChangeGameSpeed(this.ChangeGameSpeed));
        }
        this.InitSpellEffect();
        this.SetHeadScale();
    }

    /// <summary>
    /// Chooses how many footprint objects to pre-create. A Story-mode patroller gets two per half
    /// metre of patrol line, with a minimum of 10. Example: a 7.3 m patrol gives (int)(7.3 / 0.5) =
    /// 14, times 2 = 28 marks. A 2 m patrol gives 8, raised to 10. Non-Story modes always get 5.
    /// </summary>
    private void InitFootMakrPool()
    {
        int footMarkCount = 0;
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Story)
        {
            if (this._startState != NPCCtrl.NPCState.Sleep)
            {
                if (this._eAwakePattern == NPCCtrl.NPCAwakePattern.Patrol)
                {
                    float patrolDistance = Vector3.Distance(this._startPointObject.transform.position, this._endPointObject.transform.position);
                    footMarkCount = (int)(patrolDistance / 0.5f) * 2;
                    if (footMarkCount < 10)
                    {
                        footMarkCount = 10;
                    }
                }
                else if (this._eAwakePattern == NPCCtrl.NPCAwakePattern.Vigilance)
                {
                    footMarkCount = 4;
                }
                else if (this._viewSight || this._startState == NPCCtrl.NPCState.Chase)
                {
                    footMarkCount = 10;
                }
            }
            else if (this._eAwakePattern == NPCCtrl.NPCAwakePattern.Patrol)
            {
                footMarkCount = 10;
            }
            else
            {
                footMarkCount = 4;
            }
        }
        else
        {
            footMarkCount = 5;
        }
        // With a count of 0 the pool stays null. CreateFootMark relies on a non-null pool, so
        // footprints must not be requested for such an NPC.
        if (footMarkCount > 0)
        {
            this._footMarkPool = new GameObject[footMarkCount];
            for (int i = 0; i < this._footMarkPool.Length; i++)
            {
                // Marks are parented to the NPC's parent rather than the NPC, so they stay where
                // they were placed while the NPC walks on.
                this._footMarkPool[i] = UnityEngine.Object.Instantiate<GameObject>(this._footMarkObject, base.transform.parent);
                this._footMarkPool[i].SetActive(false);
            }
            // Starting at -1 makes the first GetFootMarkObject call return slot 0.
            this._currentFootMarkPoolIndex = -1;
        }
        else
        {
            this._footMarkPool = null;
        }
    }

    /// <summary>
    /// Ring buffer: with 5 marks the indices go 0 through 4 and then back to 0, reusing the oldest
    /// mark.
    /// </summary>
    private GameObject GetFootMarkObject()
    {
        this._currentFootMarkPoolIndex = (this._currentFootMarkPoolIndex + 1) % this._footMarkPool.Length;
        return this._footMarkPool[this._currentFootMarkPoolIndex];
    }

    /// <summary>
    /// Matches the 3-unit _explosionRange constant and the explosion gizmo radius drawn in
    /// OnDrawGizmos.
    /// </summary>
    public float GetExplosionRange()
    {
        return 3f;
    }

    public GameObject GetHeadObject()
    {
        return this._headModel;
    }

    public Vector3 GetHeadPosition()
    {
        return this._headModel.transform.position;
    }

    /// <summary>
    /// The point on the NPC's ground level directly below the head: the head's x and z with the
    /// root's y.
    /// </summary>
    public Vector3 GetHeadPositionLand()
    {
        return new Vector3(this._headModel.transform.position.x, this._npcTr.position.y, this._headModel.transform.position.z);
    }

    public Vector3 GetPosition()
    {
        return this._npcTr.position;
    }

    public void SetPosition(Vector3 position)
    {
        this._npcTr.position = position;
    }

    public void SetPositionAndRotation(Vector3 position, Vector3 rotation)
    {
        this._npcTr.position = position;
        this._npcTr.rotation = Quaternion.Euler(rotation);
    }

    /// <summary>
    /// Moves only the model child's local height; it does nothing when no model is assigned.
    /// </summary>
    public void SetModelPositionY(float y)
    {
        if (this._npcModel != null)
        {
            this._npcModel.transform.localPosition = new Vector3(this._npcModel.transform.localPosition.x, y, this._npcModel.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Assumes a uniform scale and reads only x; it returns 1 when no model is assigned.
    /// </summary>
    public float GetModelScale()
    {
        if (this._npcModel != null)
        {
            return this._npcModel.transform.localScale.x;
        }
        return 1f;
    }

    public void SetModelScale(float s)
    {
        if (this._npcModel != null)
        {
            this._npcModel.transform.localScale = new Vector3(s, s, s);
        }
    }

    public void SetModelScaleXZ(float s)
    {
        if (this._npcModel != null)
        {
            this._npcModel.transform.localScale = new Vector3(s, this._npcModel.transform.localScale.y, s);
        }
    }

    private void LoadAttributeTable()
    {
    }

    /// <summary>
    /// Builds the waypoint table read by NPCActionCtrl. Speeds are multiplied by the difficulty
    /// ratio while stay times are divided by it. With a ratio of 1.25, a speed of 2 becomes 2.5 and
    /// a 2 s stay becomes 1.6 s. Angles become absolute yaw: a point facing 90 with _angleStart -30
    /// gives 60.
    /// </summary>
    private void InitAIInfo()
    {
        if (this._startPointObject != null)
        {
            TargetPointInfo startPointInfo = this._startPointObject.GetComponent<TargetPointInfo>();
            this._arrTargetPointInfo[0].vPoint = this._startPointObject.transform.position;
            this._arrTargetPointInfo[0].fSpeed = startPointInfo._speed * DataMgr.Instance.GetDifficultySpeedRatio();
            this._arrTargetPointInfo[0].fRotationSpeed = startPointInfo._rotationSpeed * DataMgr.Instance.GetDifficultySpeedRatio();
            this._arrTargetPointInfo[0].fAngleStart = this._startPointObject.transform.eulerAngles.y + startPointInfo._angleStart;
            this._arrTargetPointInfo[0].fAngleEnd = this._startPointObject.transform.eulerAngles.y + startPointInfo._angleEnd;
            this._arrTargetPointInfo[0].fStayTime = startPointInfo._stayTime / DataMgr.Instance.GetDifficultySpeedRatio();
            // The NPC is teleported onto the start point and takes its facing, so a re-init
            // returns it to the start of its route.
            this._npcTr.position = this._startPointObject.transform.position;
            this._npcTr.rotation = this._startPointObject.transform.rotation;
            // End and extra points are only read when a start point exists. Each assigned point
            // must carry a TargetPointInfo.
            if (this._endPointObject != null)
            {
                TargetPointInfo endPointInfo = this._endPointObject.GetComponent<TargetPointInfo>();
                this._arrTargetPointInfo[1].vPoint = this._endPointObject.transform.position;
                this._arrTargetPointInfo[1].fSpeed = endPointInfo._speed * DataMgr.Instance.GetDifficultySpeedRatio();
                this._arrTargetPointInfo[1].fRotationSpeed = endPointInfo._rotationSpeed * DataMgr.Instance.GetDifficultySpeedRatio();
                this._arrTargetPointInfo[1].fAngleStart = this._endPointObject.transform.eulerAngles.y + endPointInfo._angleStart;
                this._arrTargetPointInfo[1].fAngleEnd = this._endPointObject.transform.eulerAngles.y + endPointInfo._angleEnd;
                this._arrTargetPointInfo[1].fStayTime = endPointInfo._stayTime / DataMgr.Instance.GetDifficultySpeedRatio();
            }
            if (this._exPositionArr != null)
            {
                TargetPointInfo exPointInfo;
                for (int i = 0; i < this._exPositionArr.Length; i++)
                {
                    exPointInfo = this._exPositionArr[i].GetComponent<TargetPointInfo>();
                    // Extra points follow the two fixed slots, so extra point i lands at index 2 +
                    // i.
                    this._arrTargetPointInfo[2 + i].vPoint = this._exPositionArr[i].transform.position;
                    this._arrTargetPointInfo[2 + i].fSpeed = exPointInfo._speed * DataMgr.Instance.GetDifficultySpeedRatio();
                    this._arrTargetPointInfo[2 + i].fRotationSpeed = exPointInfo._rotationSpeed * DataMgr.Instance.GetDifficultySpeedRatio();
                    this._arrTargetPointInfo[2 + i].fAngleStart = this._exPositionArr[i].transform.eulerAngles.y + exPointInfo._angleStart;
                    this._arrTargetPointInfo[2 + i].fAngleEnd = this._exPositionArr[i].transform.eulerAngles.y + exPointInfo._angleEnd;
                    this._arrTargetPointInfo[2 + i].fStayTime = exPointInfo._stayTime / DataMgr.Instance.GetDifficultySpeedRatio();
                }
            }
        }
        else
        {
            // Without a start point, slot 0 becomes a stay-in-place point at the NPC's current
            // position with unit speed, unit rotation speed, zero angles and a 1 s stay.
            this._arrTargetPointInfo[0].vPoint = base.transform.position;
            this._arrTargetPointInfo[0].fSpeed = 1f;
            this._arrTargetPointInfo[0].fRotationSpeed = 1f;
            this._arrTargetPointInfo[0].fAngleStart = 0f;
            this._arrTargetPointInfo[0].fAngleEnd = 0f;
            this._arrTargetPointInfo[0].fStayTime = 1f;
        }
        // A new action controller is created on every InitNPC call, replacing any previous one.
        // InitDefenceModeNPC and SetStartState depend on it existing.
        this._actionCtrl = new NPCActionCtrl(this);
    }

    public void SetDefenceModeType(DefenceMgr.DefenceMobType type)
    {
        this._defenceModeType = type;
    }

    public DefenceMgr.DefenceMobType GetDefenceModeType()
    {
        return this._defenceModeType;
    }

    /// <summary>
    /// Ground blood particle systems are fetched lazily on first use. With isForever,
    /// size-over-lifetime is turned off so pooled ground blood does not shrink away. Otherwise the
    /// start lifetime is set to _afterDeadDownTime - 1, which is 5 s with the default 6. The module
    /// locals are Unity struct handles, so setting their properties writes straight through to the
    /// particle system.
    /// </summary>
    public void InitForeverBloodEffect(bool isForever)
    {
        if (isForever)
        {
            if (this._bloodEffectDirectionGroundPS == null)
            {
                this._bloodEffectDirectionGroundPS = this._bloodEffectDirectionGround.GetComponent<ParticleSystem>();
                this._weakHeadBloodEffectGoundPS = this._weakHeadBloodEffectGround.GetComponent<ParticleSystem>();
            }
            var sizeOverLifetimeModule = this._bloodEffectDirectionGroundPS.sizeOverLifetime;
            sizeOverLifetimeModule.enabled = false;
            // Only WeakHead NPCs also adjust the weak-head ground blood system; the local module
            // handle is repointed to it.
            if (this._npcType == NPCCtrl.NPCType.WeakHead)
            {
                sizeOverLifetimeModule = this._weakHeadBloodEffectGoundPS.sizeOverLifetime;
                sizeOverLifetimeModule.enabled = false;
            }
        }
        else
        {
            if (this._bloodEffectDirectionGroundPS == null)
            {
                this._bloodEffectDirectionGroundPS = this._bloodEffectDirectionGround.GetComponent<ParticleSystem>();
                this._weakHeadBloodEffectGoundPS = this._weakHeadBloodEffectGround.GetComponent<ParticleSystem>();
            }
            var mainModule = this._bloodEffectDirectionGroundPS.main;
            mainModule.startLifetimeMultiplier = NPCCtrl._afterDeadDownTime - 1f;
            if (this._npcType == NPCCtrl.NPCType.WeakHead)
            {
                mainModule = this._weakHeadBloodEffectGoundPS.main;
                mainModule.startLifetimeMultiplier = NPCCtrl._afterDeadDownTime - 1f;
            }
        }
    }

    public void SetAwakePattern(NPCCtrl.NPCAwakePattern pattern)
    {
        this._eAwakePattern = pattern;
    }

    /// <summary>
    /// Material slot 1 is the gold look and slot 0 the normal one, so _bodyMaterial needs at least
    /// two entries whenever a body model is assigned.
    /// </summary>
    public void SetGold(bool isGold)
    {
        this._isGoldType = isGold;
        if (this._bodyModel != null)
        {
            if (this._isGoldType)
            {
                this._mobRenderer.material = this._bodyMaterial[1];
            }
            else
            {
                this._mobRenderer.material = this._bodyMaterial[0];
            }
        }
    }

    /// <summary>
    /// Resets a pooled NPC for another Defence-mode spawn. It clears death, casting and rebirth
    /// state, head arrows, ragdoll and pause. It then sets a start state by mob type, places and
    /// aims the NPC, and sets its chase speed. The subscription to game-speed changes is removed
    /// again in DeleteMob.
    /// </summary>
    public void InitDefenceModeNPC(Vector3 startPosition, Vector3[] targetPositions, float speed, bool isGold = false)
    {
        this.InitDebufList();
        InGameMgr.instance.AddNoticeChangeGameSpeed(new InGameMgr.NoticeChangeGameSpeed(this.ChangeGameSpeed));
        this._animator.enabled = true;
        this.SetGold(isGold);
        this._spellTargetInfo.targetID = -1;
        this._nowRebirth = false;
        this._nowCasting = false;
        this._isDead = false;
        this._deadID = -1;
        // Resetting both the stored and live animation speed to 1 (times game speed) undoes the 3x
        // speed set for explosion deaths.
        this._beforeAniSpeed = 1f;
        this.SetAnimationSpeed(1f);
        this._bBloodDecalCreated = false;
        this._headArrowsCtrl.Clear();
        this._nvAgent.enabled = true;
        this._bNVAgentStop = false;
        this.SetRagdoll(false);
        this._bNowPause = false;
        // Leader mob types come back awake and patrolling. Big mobs regrow their horn and chase
        // while gazing. Every other type chases while gazing. SetStartState acts on these choices
        // on the next Update.
        switch (this._defenceModeType)
        {
        case DefenceMgr.DefenceMobType.LeaderRessurection:
        case DefenceMgr.DefenceMobType.LeaderAttack:
            this._startState = NPCCtrl.NPCState.Awake;
            this._eAwakePattern = NPCCtrl.NPCAwakePattern.Patrol;
            break;
        case DefenceMgr.DefenceMobType.Big:
            this._hornCtrl.Resurrection();
            this._startState = NPCCtrl.NPCState.Chase;
            this._eAwakePattern = NPCCtrl.NPCAwakePattern.Gaze;
            break;
        default:
            this._startState = NPCCtrl.NPCState.Chase;
            this._eAwakePattern = NPCCtrl.NPCAwakePattern.Gaze;
            break;
        }
        this._startStateSet = false;
        this._viewSight = false;
        this.SetActivLineOfSight(false);
        this._defenceChaseTargetInfo.Reset(targetPositions);
        base.transform.position = startPosition;
        // Faces the first target when targets were given; otherwise it faces the player.
        if (this._defenceChaseTargetInfo.targetCount != 0)
        {
            base.transform.LookAt(this._defenceChaseTargetInfo.targetPositions[0]);
        }
        else
        {
            base.transform.LookAt(InGameMgr.instance.GetPlayerTransform());
        }
        // The action controller is created by InitAIInfo during InitNPC, so it can still be null
        // if this runs before Start.
        if (this._actionCtrl != null)
        {
            this._actionCtrl.ResetActionCtrl();
        }
        // Replaces the difficulty-scaled chase speed from Awake with the spawn's given speed.
        this._chaseSpeed = speed;
        this._afterDeadDown._isChanging = false;
        this._rebirthComplete._isChanging = false;
        this._nowCasting = false;
        this._spellTargetInfo.targetID = -1;
        if (this._underCollider != null)
        {
            this._underCollider.SetActive(true);
        }
        this.InitSpellEffect();
        this.SetHeadScale();
    }

    public void StartChase()
    {
        this._actionCtrl.StartChase();
    }

    /// <summary>
    /// Called every Update but acts once per init, because _startStateSet stays true until InitNPC
    /// or InitDefenceModeNPC clears it. States without a case, such as Sleep, still mark the start
    /// as applied.
    /// </summary>
    private void SetStartState()
    {
        if (!this._startStateSet)
        {
            switch (this._startState)
            {
            case NPCCtrl.NPCState.Wakening:
                this._animator.SetTrigger("tWakening");
                break;
            case NPCCtrl.NPCState.Awake:
                this._animator.SetTrigger("tAwake");
                break;
            case NPCCtrl.NPCState.Chase:
                this._actionCtrl.StartChase();
                break;
            case NPCCtrl.NPCState.Die:
                // _isDead is set first because SetDie does not set it. Update's death timers only
                // run while it is true. The dead ID is -1, so no kill is reported.
                this._isDead = true;
                this.SetDie(Vector3.zero, -1);
                break;
            }
            this._startStateSet = true;
        }
    }

    public int GetTargetPositionCount()
    {
        return this._arrTargetPointInfo.Length;
    }

    /// <summary>
    /// The first dead ID wins and is reported to InGameMgr; later calls are ignored until InitNPC,
    /// InitDefenceModeNPC or EndRebirthBeforeEffect resets it. Arrow kills pass the arrow ID, the
    /// all-kill path -2, buff deaths -3 and start-state deaths -1.
    /// </summary>
    public void SetDeadID(int deadID)
    {
        if (this._deadID == -1)
        {
            this._deadID = deadID;
            InGameMgr.instance.CheckNPCDeadID(deadID);
        }
    }

    public int GetDeadID()
    {
        return this._deadID;
    }

    public void SetID(int npcID)
    {
        this._npcID = npcID;
    }

    public int GetID()
    {
        return this._npcID;
    }

    /// <summary>
    /// Order matters. The start state is applied first. Dead-body timers run only while dead. The
    /// damage-pause countdown resumes movement when it reaches zero. Only one of the two tweens
    /// advances per frame, with sinking taking priority over growing back.
    /// </summary>
    private void Update()
    {
        this.SetStartState();
        if (this._isDead)
        {
            this.UpdateAfterDeadRagdoll();
            this.UpdateAfterDeadBodyEffect();
        }
        // Counts down in in-game time, so the pause lasts longer at slower game speeds. At zero it
        // ends the pause, which also restarts the chase unless the NPC is dead.
        if (this._damagePause > 0f)
        {
            this._damagePause -= InGameMgr.instance.GetInGameDeltaTime(false);
            if (this._damagePause <= 0f)
            {
                this._damagePause = 0f;
                this.SetDamagePause(false, 0.2f);
            }
        }
        // Sinking tween from SetAfterDeadDownEffect. The root's y follows the tween value, and the
        // blood decal shrinks from its stored scale to zero. Halfway through a 1 s sink, a decal
        // of scale 1.6 is 0.8.
        if (this._afterDeadDown._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref this._afterDeadDown, InGameMgr.instance.GetInGameDeltaTime(false), false);
            float downRatio = this._afterDeadDown._currentTime / this._afterDeadDown._targetTime;
            this._bloodDecal.transform.localScale = Vector3.one * this._afterDeadBloodDecalScale * (1f - downRatio);
            base.transform.position = new Vector3(base.transform.position.x, this._afterDeadDown._currentV, base.transform.position.z);
            // When sinking finishes, a rebirth target revives in place and anything else is
            // returned or reset through DeleteMob.
            if (!this._afterDeadDown._isChanging)
            {
                if (this._nowRebirth)
                {
                    this.EndRebirthBeforeEffect();
                }
                else
                {
                    this.DeleteMob();
                }
            }
        }
        else if (this._rebirthComplete._isChanging)
        {
            MyUtil.UpdateValueWithTimeRatio(ref this._rebirthComplete, InGameMgr.instance.GetInGameDeltaTime(false), false);
            base.transform.localScale = Vector3.one * this._rebirthComplete._currentV;
            if (!this._rebirthComplete._isChanging)
            {
                this._actionCtrl.StartChase();
            }
        }
        this.UpdateUnderShadowPosition();
    }

    /// <summary>
    /// Takes the midpoint of the two feet, then the midpoint between the head and that point,
    /// flattened to y 0. Head at (2, 0.3, 0) and feet centre at (0, 0.1, 0) give (1, 0, 0).
    /// Resurrection effects are placed there.
    /// </summary>
    public Vector3 GetDeadBodyCenter()
    {
        Vector3 footCenter = this._leftFoot.transform.position - (this._leftFoot.transform.position - this._rightFoot.transform.position) * 0.5f;
        Vector3 result = this._headModel.transform.position - (this._headModel.transform.position - footCenter) * 0.5f;
        result.y = 0f;
        return result;
    }

    /// <summary>
    /// Multicast delegate fired once with the NPC ID by each death path (SetDie and
    /// SetDieExplosion).
    /// </summary>
    public void AddNoticeNPCDie(NPCCtrl.NoticeNPCDie func)
    {
        this._NoticeNPCDie += func;
    }

    public void RemoveNoticeNPCDie(NPCCtrl.NoticeNPCDie func)
    {
        this._NoticeNPCDie -= func;
    }

    public NPCCtrl.NVAgentInfo GetNVAgentPureInfo()
    {
        return this._nvAgentPureInfo;
    }

    /// <summary>
    /// Stores the unscaled speed and applies it times the game speed. A speed of 2 at game speed
    /// 0.5 drives the agent at 1, and ChangeGameSpeed can rescale it later from the stored 2.
    /// </summary>
    public void SetNVAgentSpeed(float speed)
    {
        this._nvAgentPureInfo.speed = speed;
        this._nvAgent.speed = speed * InGameMgr.instance.GetGameSpeed();
    }

    /// <summary>
    /// Pass real to get the live, game-speed-scaled agent value instead of the stored unscaled one.
    /// </summary>
    public float GetNVAgentSpeed(bool real = false)
    {
        if (real)
        {
            return this._nvAgent.speed;
        }
        return this._nvAgentPureInfo.speed;
    }

    public void SetNVAgentAngularSpeed(float speed)
    {
        this._nvAgentPureInfo.angularSpeed = speed;
        this._nvAgent.angularSpeed = speed * InGameMgr.instance.GetGameSpeed();
    }

    public float GetNVAgentAngularSpeed(bool real = false)
    {
        if (real)
        {
            return this._nvAgent.angularSpeed;
        }
        return this._nvAgentPureInfo.angularSpeed;
    }

    /// <summary>
    /// Velocity is stored and scaled here, but ChangeGameSpeed does not rescale it later.
    /// </summary>
    public void SetNVAgnetVelocity(Vector3 v)
    {
        this._nvAgentPureInfo.velocity = v;
        this._nvAgent.velocity = v * InGameMgr.instance.GetGameSpeed();
    }

    public void SetNVAgentAcceleration(float a)
    {
        this._nvAgentPureInfo.acceleration = a;
        this._nvAgent.acceleration = a * InGameMgr.instance.GetGameSpeed();
    }

    /// <summary>
    /// The stop flag is set even when the agent is disabled, so Resume will not restart an agent
    /// that was stopped on purpose.
    /// </summary>
    public void NVAgentStop()
    {
        if (this._nvAgent.enabled)
        {
            this._nvAgent.isStopped = true;
        }
        this._bNVAgentStop = true;
    }

    /// <summary>
    /// While paused, only the flag is cleared; Resume restarts the agent later because the flag is
    /// now false.
    /// </summary>
    public void NVAgentResume()
    {
        this._bNVAgentStop = false;
        if (!this._bNowPause)
        {
            if (this._nvAgent.enabled)
            {
                this._nvAgent.isStopped = false;
            }
        }
        else
        {
            Debug.Log("now Pause");
        }
    }

    /// <summary>
    /// During a pause only the stored speed changes, and Resume applies it. Otherwise it is applied
    /// at once, times the game speed.
    /// </summary>
    public void SetAnimationSpeed(float speed)
    {
        if (this._bNowPause)
        {
            this._beforeAniSpeed = speed;
        }
        else
        {
            this._beforeAniSpeed = speed;
            this._animator.speed = speed * InGameMgr.instance.GetGameSpeed();
        }
    }

    /// <summary>
    /// Game-speed notice handler. It rebuilds the live animator and agent values from the stored
    /// unscaled ones, so repeated changes do not compound. Velocity is left as it is.
    /// </summary>
    public void ChangeGameSpeed(float speed)
    {
        this._animator.speed = this._beforeAniSpeed * speed;
        this._nvAgent.acceleration = this._nvAgentPureInfo.acceleration * speed;
        this._nvAgent.speed = this._nvAgentPureInfo.speed * speed;
        this._nvAgent.angularSpeed = this._nvAgentPureInfo.angularSpeed * speed;
    }

    public bool NowDamagePause()
    {
        return this._damagePause > 0f;
    }

    /// <summary>
    /// Activating freezes the animator and stops the agent for pauseTime, and Update counts it
    /// down. Deactivating is ignored once dead, so a corpse is not revived into a chase. Otherwise
    /// it restarts animation, movement and the chase.
    /// </summary>
    public void SetDamagePause(bool active, float pauseTime = 0.2f)
    {
        if (active)
        {
            this._damagePause = pauseTime;
            this._animator.enabled = false;
            this.NVAgentStop();
        }
        else if (!this._isDead)
        {
            this._damagePause = 0f;
            this._animator.enabled = true;
            this.NVAgentResume();
            this.StartChase();
        }
    }

    public bool IsPause()
    {
        return this._bNowPause;
    }

    /// <summary>
    /// Recovers the unscaled animation speed by dividing out the game speed: an animator at 1.5
    /// under game speed 1.5 stores 1. It then freezes the animator. A dead or disabled agent is
    /// left untouched.
    /// </summary>
    public void Pause()
    {
        this._bNowPause = true;
        if (!this._isDead && this._nvAgent.enabled)
        {
            this._nvAgent.isStopped = true;
        }
        this._beforeAniSpeed = this._animator.speed / InGameMgr.instance.GetGameSpeed();
        this._animator.speed = 0f;
    }

    /// <summary>
    /// The agent restarts only if nothing else stopped it (NVAgentStop). The animation returns to
    /// the stored speed times the current game speed, which may have changed during the pause.
    /// </summary>
    public void Resume()
    {
        this._bNowPause = false;
        if (!this._bNVAgentStop)
        {
            this._nvAgent.isStopped = false;
        }
        this._animator.speed = this._beforeAniSpeed * InGameMgr.instance.GetGameSpeed();
    }

    public void SetSpellTargetInfo(Vector3 position, NPCCtrl.SpellTargetType targetType, int targetID)
    {
        this._spellTargetInfo.position = position;
        this._spellTargetInfo.targetType = targetType;
        this._spellTargetInfo.targetID = targetID;
    }

    /// <summary>
    /// Indexes _spellEffectObjects directly, so idx must be within the array. Slot 2 holds the
    /// object returned by CreateResurrection and slot 3 the leader death effect.
    /// </summary>
    public void SetSpellEffectPosition(int idx, Vector3 position)
    {
        this._spellEffectObjects[idx].transform.position = position;
    }

    public void LeaderDeadEffectOn()
    {
        this._spellEffectObjects[3].SetActive(true);
    }

    public bool NowCasting()
    {
        return this._nowCasting;
    }

    /// <summary>
    /// Runs while casting or while a target is set. It tells the target NPC to drop its rebirth,
    /// then clears this caster's effect and target. The target ID is expected to resolve through
    /// GetNPCCtrl.
    /// </summary>
    public void CancelResurrection()
    {
        if (this._nowCasting || this._spellTargetInfo.targetID != -1)
        {
            InGameMgr.instance.GetNPCCtrl(this._spellTargetInfo.targetID).CancelRebirth();
            this.CastResurrection(false, 0f);
        }
    }

    /// <summary>
    /// Activating needs a target set by SetSpellTargetInfo. It shows cast effect 0 and spawns the
    /// resurrection object at the target's body centre into slot 2. The target then starts rebirth
    /// over castTime. Deactivating hides effect 0, ends and clears slot 2, and drops the target.
    /// </summary>
    public void CastResurrection(bool active, float castTime)
    {
        if (active)
        {
            this._nowCasting = true;
            this.SetActiveSpellEffect(active, 0);
            NPCCtrl npcctrl = InGameMgr.instance.GetNPCCtrl(this._spellTargetInfo.targetID);
            this._spellEffectObjects[2] = InGameMgr.instance.CreateResurrection(npcctrl.GetDeadBodyCenter());
            npcctrl.StartRebirth(npcctrl.GetDeadBodyCenter(), castTime);
            SoundMgr.Instance.PlayFX(11016, 1f);
        }
        else
        {
            this.SetActiveSpellEffect(active, 0);
            if (this._spellEffectObjects[2] != null)
            {
                InGameMgr.instance.EndResurrection(this._spellEffectObjects[2]);
                this._spellEffectObjects[2] = null;
            }
            this._nowCasting = false;
            this._spellTargetInfo.targetID = -1;
            UnityEngine.Debug.Log("CastResurrection False ---" + this._npcID);
        }
    }

    /// <summary>
    /// Leaders always hide slot 3, and hide slot 1 unless they resurrect others. Normal NPCs that
    /// explode show slot 0 only on difficulty 0. Other look types change nothing.
    /// </summary>
    private void InitSpellEffect()
    {
        switch (this._npcLookType)
        {
        case NPCCtrl.NPCLookType.Leader:
            this._spellEffectObjects[3].SetActive(false);
            if (this._npcResponse != NPCCtrl.NPCResponse.Resurrection)
            {
                this._spellEffectObjects[1].SetActive(false);
            }
            break;
        case NPCCtrl.NPCLookType.Normal:
            if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion && this._spellEffectObjects != null)
            {
                if (DataMgr.Instance.GetCurrentDifficulty() == 0)
                {
                    this._spellEffectObjects[0].SetActive(true);
                }
                else
                {
                    this._spellEffectObjects[0].SetActive(false);
                }
            }
            break;
        }
    }

    /// <summary>
    /// Does nothing when the effect array is missing or shorter than idx + 1.
    /// </summary>
    public void SetActiveSpellEffect(bool active, int idx = 0)
    {
        if (this._spellEffectObjects != null && this._spellEffectObjects.Length > idx)
        {
            this._spellEffectObjects[idx].SetActive(active);
        }
    }

    public void SetActiveLookTypeEffect(bool active)
    {
        if (this._lookTypeEffect != null)
        {
            this._lookTypeEffect.SetActive(active);
        }
    }

    /// <summary>
    /// Uses the transforms cached in Awake, which only exist for the Leader look type.
    /// </summary>
    public void SetLookTypeEffectScale(float scale)
    {
        if (this._lookTypeEffect != null)
        {
            Vector3 localScale = new Vector3(scale, scale, scale);
            for (int i = 0; i < this._looktypeEffectTR.Length; i++)
            {
                this._looktypeEffectTR[i].localScale = localScale;
            }
        }
    }

    /// <summary>
    /// Called on rebirth. Big regrows its horn, Leader and Sense re-show their effect, and the
    /// others have nothing to restore.
    /// </summary>
    private void LookTypeEffectOn()
    {
        switch (this._npcLookType)
        {
        case NPCCtrl.NPCLookType.Normal:
        case NPCCtrl.NPCLookType.Small:
        case NPCCtrl.NPCLookType.Stone:
            return;
        case NPCCtrl.NPCLookType.Big:
            this._hornCtrl.Resurrection();
            return;
        case NPCCtrl.NPCLookType.Leader:
        case NPCCtrl.NPCLookType.Sense:
            this.SetActiveLookTypeEffect(true);
            return;
        default:
            return;
        }
    }

    public void LookTypeEffectDie()
    {
        switch (this._npcLookType)
        {
        case NPCCtrl.NPCLookType.Normal:
        case NPCCtrl.NPCLookType.Small:
        case NPCCtrl.NPCLookType.Big:
        case NPCCtrl.NPCLookType.Stone:
            return;
        case NPCCtrl.NPCLookType.Leader:
        case NPCCtrl.NPCLookType.Sense:
            this.SetActiveLookTypeEffect(false);
            return;
        default:
            return;
        }
    }

    /// <summary>
    /// A caster must be alive, have the Resurrection response, and have no current target. It must
    /// also be neither teleporting nor already casting. Without an action controller it can never
    /// cast.
    /// </summary>
    public bool PossibleResurrectionSpell()
    {
        if (this._actionCtrl == null)
        {
            return false;
        }
        
        if (!this._isDead && this._npcResponse == NPCCtrl.NPCResponse.Resurrection && !this.NowResurrectionSpell() && !this._actionCtrl._nowTeleporting && !this._nowCasting)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A corpse can be revived only if it is not gold, not already being revived, not an exploding
    /// type, not a Leader, and not already sinking.
    /// </summary>
    public bool PossibleRebirth()
    {
        if (!this._isGoldType && this._isDead && !this._nowRebirth && this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Explosion && this._npcLookType != NPCCtrl.NPCLookType.Leader && !this._afterDeadDown._isChanging)
        {
            return true;
        }
        return false;
    }

    public bool NowResurrectionSpell()
    {
        return this._spellTargetInfo.targetID != -1;
    }

    public bool NowRebirth()
    {
        return this._nowRebirth;
    }

    public void SetRebirthTargetFlag()
    {
        this._nowRebirth = true;
    }

    /// <summary>
    /// Sinks the corpse over half the cast time and prepares a grow-back from 0.2 to 1 scale over a
    /// fifth of it, kept stopped. With castTime 2 the sink takes 1 s and the growth 0.4 s.
    /// EndRebirthBeforeEffect starts the growth when the sink ends.
    /// </summary>
    public void StartRebirth(Vector3 position, float effectTime)
    {
        this._rebirthPosition = position;
        this.SetAfterDeadDownEffect(effectTime * 0.5f);
        MyUtil.InitValueWithTimeRatio(ref this._rebirthComplete, 0.2f, 1f, effectTime * 0.2f, 0f, 0f, 0f);
        this._rebirthComplete._isChanging = false;
        this._nowRebirth = true;
    }

    /// <summary>
    /// The sink already in progress continues; because _nowRebirth is now false, Update deletes the
    /// body when it ends.
    /// </summary>
    public void CancelRebirth()
    {
        if (this._nowRebirth)
        {
            this._nowRebirth = false;
            this._rebirthComplete._isChanging = false;
        }
    }

    /// <summary>
    /// Revives the NPC where the caster aimed. It clears debuffs and the dead ID, and restores
    /// collider, sight, animator, agent, head rigidbody and death effects. It then starts from
    /// scale 0.2, the tween's start value, so Update can grow it back.
    /// </summary>
    public void EndRebirthBeforeEffect()
    {
        this.InitDebufList();
        this._nowRebirth = false;
        base.transform.position = this._rebirthPosition;
        this._isDead = false;
        this._deadID = -1;
        if (this._underCollider != null)
        {
            this._underCollider.SetActive(true);
        }
        if (this._viewSight)
        {
            this.SetActivLineOfSight(true);
        }
        this._animator.enabled = true;
        this._nvAgent.enabled = true;
        this.NVAgentResume();
        this.InitRbody();
        this.ResetNPCDeadEffect();
        this.LookTypeEffectOn();
        base.transform.localScale = Vector3.one * 0.2f;
        this._rebirthComplete._isChanging = true;
    }

    public void SetDeleteGoldMob()
    {
        this.DeleteMob();
    }

    /// <summary>
    /// Only gold mobs trigger the delayed gold death effect.
    /// </summary>
    public void SetDieGoldMob()
    {
        if (this._isGoldType)
        {
            base.StartCoroutine(this.CreateGoldMobDieEffect());
        }
    }

    /// <summary>
    /// Waits 0.4 s, then reports the gold death 2 units above the head, where the head is at that
    /// moment.
    /// </summary>
    private IEnumerator CreateGoldMobDieEffect()
    {
        yield return new WaitForSeconds(0.4f);
        InGameMgr.instance.GoldMobDie(this._headModel.transform.position + new Vector3(0f, 2f, 0f), this._npcLookType);
        yield break;
    }

    /// <summary>
    /// Explosion kill. An already dead body just has every rigidbody pushed, except for stone
    /// types. A live one runs the shared death steps. Arrow-credited kills (deadID 0 or above)
    /// score 2 hits. The all-kill item (-2) scores 1 and is not counted as item score.
    /// </summary>
    public void SetDieExplosion(float force, Vector3 center, float range, int deadID)
    {
        if (this._isDead)
        {
            if (this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Stone)
            {
                for (int i = 0; i < this._rbody.Length; i++)
                {
                    this._rbody[i].AddExplosionForce(force, center, range);
                }
            }
            return;
        }
        // Set before anything else so re-entrant hit or explosion calls see the NPC as dead.
        this._isDead = true;
        InGameMgr.instance.AlertNpcDead(this._npcID);
        this.CancelResurrection();
        this.SetDeadID(deadID);
        this.SetDieGoldMob();
        if (deadID >= 0)
        {
            this.SetDefenceModeScore(2, this._headModel.transform.position, (int)this._defenceModeType, InGameMgr.DeadIDType.Noraml);
        }
        else if (deadID == -2)
        {
            this.SetDefenceModeScore(1, this._headModel.transform.position, (int)this._defenceModeType, InGameMgr.DeadIDType.AllKillItem);
        }
        if (this._underCollider != null)
        {
            this._underCollider.SetActive(false);
        }
        this.SetActivLineOfSight(false);
        this.SetAlertLineOfSight(false);
        this.NVAgentStop();
        // Stone corpses keep their NavMeshAgent enabled, only stopped; all others disable it.
        if (this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Stone)
        {
            this._nvAgent.enabled = false;
        }
        if (this._NoticeNPCDie != null)
        {
            this._NoticeNPCDie(this._npcID);
        }
        // Leaders play a hit animation instead of going limp.
        if (this._npcLookType == NPCCtrl.NPCLookType.Leader)
        {
            this._animator.SetTrigger("tHit");
        }
        else
        {
            this._animator.enabled = false;
            // Exploding types keep the animator on and stay kinematic so they can play the
            // pre-explosion animation. The stone area object is shown for them too.
            if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
            {
                this._animator.enabled = true;
                this.SetRagdoll(false);
                this._stoneAreaObject.SetActive(true);
                for (int j = 0; j < this._rbody.Length; j++)
                {
                    // A zero force leaves the velocity as it is.
                    this._rbody[j].AddForce(Vector3.zero);
                }
                this._animator.SetTrigger("tPreExplosion");
            }
            else if (this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Stone)
            {
                // Other non-stone types go ragdoll at once and are thrown by the explosion.
                this.SetRagdoll(true);
                for (int k = 0; k < this._rbody.Length; k++)
                {
                    this._rbody[k].AddExplosionForce(force, center, range);
                }
            }
            else
            {
                this.SetRagdoll(false);
                this._stoneAreaObject.SetActive(true);
                for (int l = 0; l < this._rbody.Length; l++)
                {
                    this._rbody[l].AddForce(Vector3.zero);
                }
                SoundMgr.Instance.PlayFX(11004, 1f);
            }
            this.LookTypeEffectDie();
        }
        this.AfterDeadBodyEffect();
        // Reports the kill distance to the player, rounded up: 12.2 units counts as 13.
        MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_Distance, (int)Math.Ceiling((double)Vector3.Distance(base.transform.position, InGameMgr.instance.GetPlayerTransform().position)), 0);
    }

    /// <summary>
    /// Buff kill. _isDead is set first because SetDie does not set it. The hit direction is scaled
    /// by 3.5 before SetDie's own force multipliers. It records dead ID -3 and scores one hit as an
    /// auto-kill item.
    /// </summary>
    public void SetDieFromBuf(Vector3 forceDirection)
    {
        this._isDead = true;
        this.SetDie(forceDirection * 3.5f, -3);
        this.SetDefenceModeScore(1, this._headModel.transform.position, (int)this._defenceModeType, InGameMgr.DeadIDType.AutoKillItem);
        InGameMgr.instance._cameraMgr.SetShake(0.2f, 8, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        SoundMgr.Instance.PlayFX(10003, 1f);
    }

    /// <summary>
    /// Shared arrow and buff death path; callers must already have set _isDead. It reports the
    /// death, cancels any resurrection this NPC was casting, and records the dead ID. It disables
    /// sight, collider and movement, notifies listeners, and schedules the ragdoll.
    /// </summary>
    public void SetDie(Vector3 forceDirection, int deadID)
    {
        InGameMgr.instance.AlertNpcDead(this._npcID);
        this.CancelResurrection();
        this.SetDeadID(deadID);
        this.SetDieGoldMob();
        if (this._underCollider != null)
        {
            this._underCollider.SetActive(false);
        }
        this.SetActivLineOfSight(false);
        this.SetAlertLineOfSight(false);
        this.NVAgentStop();
        if (this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Stone)
        {
            this._nvAgent.enabled = false;
        }
        if (this._NoticeNPCDie != null)
        {
            this._NoticeNPCDie(this._npcID);
        }
        if (this._npcLookType == NPCCtrl.NPCLookType.Leader)
        {
            this._animator.SetTrigger("tHit");
        }
        else
        {
            this._animator.enabled = false;
            // WeakHead bodies go ragdoll after 0.1 s with zero force, since the direction is
            // multiplied by 0.
            if (this._npcType == NPCCtrl.NPCType.WeakHead)
            {
                this.SetRagdollLater(0.1f, true, forceDirection * 0f);
            }
            else
            {
                // Non-stone heads are freed and thrown at once with 3000 times the head scale,
                // which is 4500 on the easy difficulty. The rest of the body follows shortly after
                // through SetRagdollLater.
                if (this._npcDeadEffect != NPCCtrl.NPCDeadEffect.Stone)
                {
                    this._headRbody.isKinematic = false;
                    this._headRbody.AddForce(forceDirection * 3000f * this.GetHeadScale());
                }
                // Big bodies wait 0.1 s before going ragdoll, others 0.05 s. The body force is
                // 2000 times the passed direction.
                if (this._npcLookType == NPCCtrl.NPCLookType.Big)
                {
                    this.SetRagdollLater(0.1f, true, forceDirection * 2000f);
                }
                else
                {
                    this.SetRagdollLater(0.05f, true, forceDirection * 2000f);
                }
            }
            this.LookTypeEffectDie();
        }
        this.AfterDeadBodyEffect();
        MyGameCenterMgr.Instance.CheckAchievementType(AchievementData.AchieveType.KillMob_Distance, (int)Math.Ceiling((double)Vector3.Distance(base.transform.position, InGameMgr.instance.GetPlayerTransform().position)), 0);
    }

    /// <summary>
    /// Sets how long the corpse lies before its next step. In Defence mode a kill with no dead ID
    /// waits 1 s and any other kill waits _afterDeadDownTime (6 s by default). Other modes wait 5
    /// s.
    /// </summary>
    private void AfterDeadBodyEffect()
    {
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            if (this._deadID == -1)
            {
                this._afterDeadTimer = 1f;
            }
            else
            {
                this._afterDeadTimer = NPCCtrl._afterDeadDownTime;
            }
        }
        else
        {
            this._afterDeadTimer = 5f;
        }
    }

    /// <summary>
    /// The timer is frozen while a rebirth is pending. In Defence mode expiry starts a 1 s sink
    /// that ends in DeleteMob. In other modes the corpse is frozen in place, the blood decal is
    /// placed, and the ground blood is paused.
    /// </summary>
    private void UpdateAfterDeadBodyEffect()
    {
        if (this._afterDeadTimer > 0f && !this._nowRebirth)
        {
            this._afterDeadTimer -= InGameMgr.instance.GetInGameDeltaTime(false);
            if (this._afterDeadTimer <= 0f)
            {
                if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
                {
                    this.SetAfterDeadDownEffect(1f);
                }
                else
                {
                    this.InitRbody();
                    this.SetRagdoll(false);
                    this.CreateBloodDecal();
                    this._bloodEffectDirectionGroundPS.Pause();
                    this._weakHeadBloodEffectGoundPS.Pause();
                }
            }
        }
    }

    /// <summary>
    /// Stops physics and starts a tween from the current height down to -1, -1.5 for Big or -2 for
    /// Stone, over effectTime. The decal's current scale is saved so Update can shrink it in step
    /// with the sink.
    /// </summary>
    public void SetAfterDeadDownEffect(float effectTime = 1f)
    {
        this.InitRbody();
        this.SetRagdoll(false);
        float targetValue = -1f;
        switch (this._npcLookType)
        {
        case NPCCtrl.NPCLookType.Big:
            targetValue = -1.5f;
            break;
        case NPCCtrl.NPCLookType.Stone:
            targetValue = -2f;
            break;
        }
        this._afterDeadBloodDecalScale = this._bloodDecal.transform.localScale.x;
        MyUtil.InitValueWithTimeRatio(ref this._afterDeadDown, base.transform.position.y, targetValue, effectTime, 0f, 0f, 0f);
    }

    /// <summary>
    /// Returns head arrows, blood decal and blood effects to their rest state under the head and
    /// hides them, ready for reuse. In Defence mode the head arrows are reparented to the mob
    /// position before being cleared.
    /// </summary>
    public void ResetNPCDeadEffect()
    {
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            this._headArrowsCtrl.SetParent(DefenceMgr.instance._mobPosition.transform);
        }
        this._headArrowsCtrl.Clear();
        this._headModel.transform.localScale = Vector3.one * this.GetHeadScale();
        this._bloodDecal.transform.SetParent(this._headModel.transform);
        this._bloodDecal.SetActive(false);
        this._bloodEffect.transform.SetParent(this._headModel.transform);
        this._bloodEffect.SetActive(false);
        this._bloodEffectDirectionPS.Clear();
        this._bloodEffectDirection.SetActive(false);
        this._blackBlood.transform.SetParent(this._headModel.transform);
        this._blackBlood.transform.localPosition = this._blackBloodFirstPosition;
        this._blackBlood.SetActive(false);
        this._blackBloodPS.Clear();
        this._bBloodDecalCreated = false;
    }

    /// <summary>
    /// Removal with a new delegate of the same method works because delegates compare by target and
    /// method. In Defence mode the object goes back to DefenceMgr's pool for its mob type.
    /// </summary>
    public void DeleteMob()
    {
        InGameMgr.instance.DeleteNoticeChangeGameSpeed(new InGameMgr.NoticeChangeGameSpeed(this.ChangeGameSpeed));
        if (InGameMgr.instance.NowDefenceMode())
        {
            DefenceMgr.instance.PushMob(base.gameObject, this._defenceModeType);
        }
        this.ResetNPCDeadEffect();
    }

    public bool IsSeePlayer()
    {
        return this._lineOfSight.SeeByTag("Player");
    }

    public float GetSightDistance()
    {
        return this._lineOfSight.GetMaxDistance();
    }

    private void UpdateLineOfSight()
    {
        if (this._lineOfSight.SeeByTag("Player"))
        {
            this._lineOfSight.SetStatus(LineOfSight.Status.Alerted);
        }
        else
        {
            this._lineOfSight.SetStatus(LineOfSight.Status.Idle);
        }
    }

    /// <summary>
    /// Enabling the ragdoll makes every rigidbody non-kinematic, so physics moves the body;
    /// disabling makes them kinematic again.
    /// </summary>
    private void SetRagdoll(bool isEnable)
    {
        for (int i = 0; i < this._rbody.Length; i++)
        {
            this._rbody[i].isKinematic = !isEnable;
        }
    }

    /// <summary>
    /// Only records the request. UpdateAfterDeadRagdoll applies it after the wait, and only while
    /// the NPC is dead.
    /// </summary>
    private void SetRagdollLater(float time, bool isEnable, Vector3 force)
    {
        this._afterDeadRagdollInfo.waitTime = time;
        this._afterDeadRagdollInfo.isEnable = isEnable;
        this._afterDeadRagdollInfo.forceV3 = force;
    }

    /// <summary>
    /// Counts the wait down in in-game time and acts once, based on the death effect. None goes
    /// ragdoll and pushes every rigidbody with the stored force. Stone stays kinematic and shows
    /// its area. Explosion turns the animator back on at 3x speed and triggers the pre-explosion
    /// animation.
    /// </summary>
    private void UpdateAfterDeadRagdoll()
    {
        if (this._afterDeadRagdollInfo.waitTime > 0f)
        {
            this._afterDeadRagdollInfo.waitTime -= InGameMgr.instance.GetInGameDeltaTime(false);
            if (this._afterDeadRagdollInfo.waitTime <= 0f)
            {
                switch (this._npcDeadEffect)
                {
                case NPCCtrl.NPCDeadEffect.None:
                    this.SetRagdoll(this._afterDeadRagdollInfo.isEnable);
                    for (int i = 0; i < this._rbody.Length; i++)
                    {
                        this._rbody[i].AddForce(this._afterDeadRagdollInfo.forceV3);
                    }
                    break;
                case NPCCtrl.NPCDeadEffect.Stone:
                    this.SetRagdoll(false);
                    this._stoneAreaObject.SetActive(true);
                    for (int j = 0; j < this._rbody.Length; j++)
                    {
                        this._rbody[j].AddForce(Vector3.zero);
                    }
                    SoundMgr.Instance.PlayFX(11004, 1f);
                    break;
                case NPCCtrl.NPCDeadEffect.Explosion:
                    this._animator.enabled = true;
                    this.SetRagdoll(false);
                    this._stoneAreaObject.SetActive(true);
                    for (int k = 0; k < this._rbody.Length; k++)
                    {
                        this._rbody[k].AddForce(Vector3.zero);
                    }
                    this.SetAnimationSpeed(3f);
                    this._animator.SetTrigger("tPreExplosion");
                    break;
                }
            }
        }
    }

    private IEnumerator SetHeadRagdollLater(float time, bool isEnable)
    {
        yield return new WaitForSeconds(time);
        this._headRbody.isKinematic = !isEnable;
        yield break;
    }

    private void InitHeadRbodyOrigin()
    {
        this._firstHeadRbodyInfo = new Vector3(this._headRbody.mass, this._headRbody.drag, this._headRbody.angularDrag);
    }

    /// <summary>
    /// Takes a fresh snapshot of the head rigidbody values, then adds 10 times the head scale to
    /// mass and 10 to each drag, and freezes rotation. The corpse head therefore settles instead of
    /// rolling. InitRbody restores the snapshot.
    /// </summary>
    private void SetHeadRbodyHevy()
    {
        this.InitHeadRbodyOrigin();
        this._headRbody.mass += 10f * this.GetHeadScale();
        this._headRbody.drag += 10f;
        this._headRbody.angularDrag += 10f;
        this._headRbody.freezeRotation = true;
    }

    /// <summary>
    /// Restores the head's original mass and drags, unfreezes it, and stops every rigidbody so a
    /// revived or reset body starts at rest.
    /// </summary>
    private void InitRbody()
    {
        this._headRbody.mass = this._firstHeadRbodyInfo.x;
        this._headRbody.drag = this._firstHeadRbodyInfo.y;
        this._headRbody.angularDrag = this._firstHeadRbodyInfo.z;
        this._headRbody.freezeRotation = false;
        for (int i = 0; i < this._rbody.Length; i++)
        {
            this._rbody[i].velocity = Vector3.zero;
            this._rbody[i].angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// WeakHead NPCs, or callers passing weakHead, get a burst detached into the world and a head
    /// squashed to zero width. When the blood flag is on, other NPCs get a directional spray,
    /// turned 180 degrees in yaw if the arrow stays in the head. With the flag off they get black
    /// blood detached into the world.
    /// </summary>
    private void CreateBloodEffect(Vector3 pos, Quaternion rotation, bool holdArrow, bool weakHead = false)
    {
        if (this._npcType == NPCCtrl.NPCType.WeakHead || weakHead)
        {
            if (DataMgr.Instance.GetBloodEffectFlag())
            {
                this._bloodEffect.transform.localPosition = Vector3.zero;
                this._bloodEffect.transform.localEulerAngles = Vector3.zero;
                this._bloodEffect.transform.SetParent(base.transform.parent);
                this._bloodEffectPS.Clear(true);
                this._bloodEffectPS.time = 0f;
                this._bloodEffect.SetActive(true);
                this._bloodEffectPS.Play();
                this._headModel.transform.localScale = new Vector3(0f, 0.2f, 0.2f);
            }
            else
            {
                this._blackBlood.transform.SetParent(base.transform.parent);
                this._blackBloodPS.Clear(true);
                this._blackBloodPS.time = 0f;
                this._blackBlood.SetActive(true);
                this._blackBloodPS.Play();
                this._headModel.transform.localScale = new Vector3(0f, 0.2f, 0.2f);
            }
            SoundMgr.Instance.PlayFX(11002, 1f);
        }
        else if (DataMgr.Instance.GetBloodEffectFlag())
        {
            if (holdArrow)
            {
                Vector3 eulerAngles = rotation.eulerAngles;
                eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y + 180f, eulerAngles.z);
                this._bloodEffectDirection.transform.rotation = Quaternion.Euler(eulerAngles);
            }
            else
            {
                this._bloodEffectDirection.transform.rotation = rotation;
            }
            this._bloodEffectDirectionPS.time = 0f;
            this._bloodEffectDirection.SetActive(true);
            this._bloodEffectDirectionPS.Play();
        }
        else
        {
            this._blackBlood.transform.rotation = rotation;
            this._blackBlood.transform.SetParent(base.transform.parent);
            this._blackBloodPS.Clear(true);
            this._blackBloodPS.time = 0f;
            this._blackBlood.SetActive(true);
            this._blackBloodPS.Play();
        }
    }

    /// <summary>
    /// Runs once per death, whether triggered by first ground contact or by the corpse timer. The
    /// decal lies flat 0.1 above the root, under the head. It gets a random integer spin of 0 to
    /// 359 degrees and a random scale from 1 to 2. The head is also made heavy.
    /// </summary>
    private void CreateBloodDecal()
    {
        if (!this._bBloodDecalCreated)
        {
            this._bBloodDecalCreated = true;
            SoundMgr.Instance.PlayFX(11001, 1f);
            if (DataMgr.Instance.GetBloodEffectFlag())
            {
                Vector3 position = new Vector3(this._headModel.transform.position.x, this._npcTr.position.y + 0.1f, this._headModel.transform.position.z);
                Quaternion decalRotation = Quaternion.Euler(90f, 0f, UnityEngine.Random.Range(0, 360));
                this._bloodDecal.transform.SetParent(base.transform.parent);
                this._bloodDecal.SetActive(true);
                float decalScale = UnityEngine.Random.Range(1f, 2f);
                this._bloodDecal.transform.position = position;
                this._bloodDecal.transform.rotation = decalRotation;
                this._bloodDecal.transform.localScale = Vector3.one * decalScale;
            }
            this.SetHeadRbodyHevy();
            InGameMgr.instance.AlertNpcDead(this._npcID);
        }
    }

    /// <summary>
    /// Turning the shadow on places it immediately, not waiting for the next Update.
    /// </summary>
    public void SetActiveUnderShadow(bool active)
    {
        this._underShadow.SetActive(active);
        if (active)
        {
            this.UpdateUnderShadowPosition();
        }
    }

    /// <summary>
    /// Keeps the shadow under the midpoint of the feet, 0.1 above the root.
    /// </summary>
    private void UpdateUnderShadowPosition()
    {
        if (this._underShadow.activeSelf)
        {
            Vector3 footCenter = this._leftFoot.transform.position - (this._leftFoot.transform.position - this._rightFoot.transform.position) * 0.5f;
            this._underShadow.transform.position = new Vector3(footCenter.x, base.transform.position.y + 0.1f, footCenter.z);
        }
    }

    /// <summary>
    /// Footprints are placed at the foot's x and z at a fixed height of 0.05 by reusing the oldest
    /// pooled mark. Each Big step also shakes the camera, more lightly in Defence mode.
    /// </summary>
    public void CreateFootMark(GameObject footObject)
    {
        Vector3 position = new Vector3(footObject.transform.position.x, 0.05f, footObject.transform.position.z);
        GameObject footMarkObject = this.GetFootMarkObject();
        footMarkObject.transform.position = position;
        footMarkObject.SetActive(true);
        if (this._npcLookType == NPCCtrl.NPCLookType.Big)
        {
            if (InGameMgr.instance.NowDefenceMode())
            {
                InGameMgr.instance._cameraMgr.SetShake(0.03f, 2, 0.0015f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
            else
            {
                InGameMgr.instance._cameraMgr.SetShake(0.05f, 2, 0.0025f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
        }
    }

    public void CreatLeftFootMark()
    {
        this.CreateFootMark(this._leftFoot);
    }

    public void CreatRightFootMark()
    {
        this.CreateFootMark(this._rightFoot);
    }

    public bool GetAleartLineOfSight()
    {
        return this._lineOfSight.GetStatus() == LineOfSight.Status.Alerted;
    }

    /// <summary>
    /// Alerting also narrows the sight angle to 15. Clearing the alert only sets Suspicious and
    /// leaves that angle as it is.
    /// </summary>
    public void SetAlertLineOfSight(bool alert)
    {
        if (alert)
        {
            this._lineOfSight.SetStatus(LineOfSight.Status.Alerted);
            this._lineOfSight.SetMaxAngle(15);
        }
        else
        {
            this._lineOfSight.SetStatus(LineOfSight.Status.Suspicious);
        }
    }

    public void SetActivLineOfSight(bool active)
    {
        this._lineOfSight.gameObject.SetActive(active);
    }

    /// <summary>
    /// Sticks the arrow into the head. The head holds up to three arrows in a ring, so a fourth
    /// destroys the oldest. InGameMgr is told to drop the arrow from its live list.
    /// </summary>
    private void ArrowHold(Collider coll, ArrowCtrl arrowCtrl)
    {
        arrowCtrl.HoldToCollisionPosition();
        arrowCtrl.ChangePostionToHeadCenter(this._headModel.transform.position);
        coll.gameObject.transform.SetParent(this._headModel.transform);
        this._headArrowsCtrl.AddArrow(coll.gameObject);
        InGameMgr.instance.DistroyLiveArrow(coll.gameObject, false);
    }

    /// <summary>
    /// Weak-head hits get a smaller shake than body hits. Each shake is lighter in Defence mode
    /// than in other modes.
    /// </summary>
    private void DamageEffect(bool isWeakHead = false)
    {
        if (isWeakHead)
        {
            if (InGameMgr.instance.NowDefenceMode())
            {
                InGameMgr.instance._cameraMgr.SetShake(0.06f, 4, 0.003f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
            else
            {
                InGameMgr.instance._cameraMgr.SetShake(0.08f, 4, 0.004f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
            SoundMgr.Instance.PlayFX(10004, 1f);
        }
        else
        {
            if (InGameMgr.instance.NowDefenceMode())
            {
                InGameMgr.instance._cameraMgr.SetShake(0.1f, 8, 0.006f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
            else
            {
                InGameMgr.instance._cameraMgr.SetShake(0.2f, 8, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
            }
            SoundMgr.Instance.PlayFX(10003, 1f);
        }
    }

    /// <summary>
    /// Only in Defence mode: adds the mob type's score times hitCount and shows a popup 1 unit up
    /// and 0.5 along z. Example: a per-type score of 100 with 2 hits adds 200. Normal and auto-kill
    /// deaths count as item score; all-kill deaths do not.
    /// </summary>
    private void SetDefenceModeScore(int hitCount, Vector3 position, int defenceMobType, InGameMgr.DeadIDType deadType)
    {
        if (InGameMgr.instance._eInGameMode == InGameMgr.InGameMode.Defence)
        {
            bool isItemScore = false;
            if (deadType == InGameMgr.DeadIDType.Noraml || deadType == InGameMgr.DeadIDType.AutoKillItem)
            {
                isItemScore = true;
            }
            InGameMgr.instance.AddModeScore(DataMgr.Instance.GetDefenceMobScore(defenceMobType) * hitCount, isItemScore);
            DefenceMgr.instance.CreateScore(position + new Vector3(0f, 1f, 0.5f), DataMgr.Instance.GetDefenceMobScore(defenceMobType), hitCount);
        }
    }

    /// <summary>
    /// Compares the arrow's flat yaw with the head's flat yaw through MyUtil and reports true above
    /// 50.
    /// </summary>
    public bool GetArrowInBack(ArrowCtrl arrowCtrl)
    {
        float arrowAngle = MyUtil.Get2DAngleFromVectorXZ(arrowCtrl.GetForward());
        float headAngle = MyUtil.Get2DAngleFromVectorXZ(this._headModel.transform.forward);
        arrowAngle = MyUtil.GetVelocityFasterToTarget(headAngle, arrowAngle);
        return arrowAngle > 50f;
    }

    /// <summary>
    /// Only free-flying arrows are handled. A live NPC is marked dead first, so overlapping
    /// triggers from the same hit are ignored. The arrow's hit count is raised before scoring, so
    /// an arrow that passes through several NPCs scores more for each later one. The look type then
    /// decides blood, effects and death.
    /// </summary>
    public void ReciveEventOnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.tag.Equals("ARROW"))
        {
            ArrowCtrl arrowCtrl = coll.gameObject.GetComponent<ArrowCtrl>();
            if (!arrowCtrl.IsHold())
            {
                if (!this._isDead)
                {
                    this._isDead = true;
                    if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
                    {
                        InGameMgr.instance.SetExplosionWaitTime();
                    }
                    arrowCtrl.AddHitCount();
                    this.SetDefenceModeScore(arrowCtrl.GetHitCount(), this._headModel.transform.position, (int)this._defenceModeType, InGameMgr.DeadIDType.Noraml);
                    bool holdArrow = false;
                    switch (this._npcLookType)
                    {
                    case NPCCtrl.NPCLookType.Normal:
                    case NPCCtrl.NPCLookType.Sense:
                    case NPCCtrl.NPCLookType.Stone:
                        // The arrow stays in the head when it has used up its penetration or the
                        // NPC turns to stone.
                        holdArrow = (arrowCtrl.IsMaxWithAddPenetrateCount() || this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Stone);
                        this.CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow, false);
                        if (holdArrow)
                        {
                            this.ArrowHold(coll, arrowCtrl);
                        }
                        this.DamageEffect(false);
                        this.SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                        break;
                    case NPCCtrl.NPCLookType.Small:
                        this.CreateBloodEffect(coll.transform.position, coll.transform.rotation, false, true);
                        this.DamageEffect(true);
                        this.SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                        break;
                    case NPCCtrl.NPCLookType.Big:
                    {
                        // A body hit counts when the horn was already broken by a different arrow,
                        // or when the arrow is outside either horn line. Otherwise the horn takes
                        // the hit.
                        bool hitBody = false;
                        if (this._hornCtrl.GetState() == HornCtrl.HornState.Broken && this._hornCtrl.GetBrokenArrowID() != arrowCtrl.GetID())
                        {
                            hitBody = true;
                        }
                        else if (!this._hornCtrl.GetArrowInForwardHornLine(arrowCtrl) || !this._hornCtrl.GetArrowInSideHornLine(arrowCtrl))
                        {
                            hitBody = true;
                        }
                        if (hitBody)
                        {
                            holdArrow = arrowCtrl.IsMaxWithAddPenetrateCount();
                            this.CreateBloodEffect(coll.transform.position, coll.transform.rotation, holdArrow, false);
                            if (holdArrow)
                            {
                                this.ArrowHold(coll, arrowCtrl);
                            }
                            this.DamageEffect(false);
                            this._hornCtrl.Dead();
                            this.SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                        }
                        else
                        {
                            // Horn hit: the NPC is revived at once, the horn breaks and remembers
                            // this arrow, and the arrow bounces back. A 0.2 s damage pause
                            // follows.
                            this._isDead = false;
                            this._hornCtrl.BreakHorn(arrowCtrl.GetID());
                            arrowCtrl.Bounce(-7f);
                            SoundMgr.Instance.PlayFX(11012, 1f);
                            this.SetDamagePause(true, 0.2f);
                        }
                        break;
                    }
                    case NPCCtrl.NPCLookType.Leader:
                        this.CreateBloodEffect(coll.transform.position, coll.transform.rotation, false, true);
                        this.DamageEffect(true);
                        this.SetDie(coll.gameObject.transform.forward, arrowCtrl.GetID());
                        this.LeaderDeadEffectOn();
                        break;
                    }
                }
                else if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Stone || this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
                {
                    this.ArrowHold(coll, arrowCtrl);
                    this.DamageEffect(false);
                    if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Stone)
                    {
                        SoundMgr.Instance.PlayFX(11004, 1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The first contact of a dead body with a Surface-tagged collider places the blood decal.
    /// </summary>
    public void ReciveEventOnCollisionEnter(Collision coll)
    {
        if (this._isDead && !this._bBloodDecalCreated && coll.gameObject.tag.Equals("Surface"))
        {
            this.CreateBloodDecal();
        }
    }

    /// <summary>
    /// Editor view: a green line to the start point, and grey patrol lines through end and extra
    /// points. When looping, the route closes back to the start. A blue sphere shows the explosion
    /// radius.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (this._startPointObject != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(base.transform.position, this._startPointObject.transform.position);
        }
        if (this._eAwakePattern == NPCCtrl.NPCAwakePattern.Patrol && this._endPointObject != null)
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawLine(this._startPointObject.transform.position, this._endPointObject.transform.position);
            if (this._exPositionArr != null && this._exPositionArr.Length > 0)
            {
                Gizmos.DrawLine(this._endPointObject.transform.position, this._exPositionArr[0].transform.position);
                for (int i = 1; i < this._exPositionArr.Length; i++)
                {
                    Gizmos.DrawLine(this._exPositionArr[i - 1].transform.position, this._exPositionArr[i].transform.position);
                }
                if (this._loopMoving)
                {
                    Gizmos.DrawLine(this._exPositionArr[this._exPositionArr.Length - 1].transform.position, this._startPointObject.transform.position);
                }
            }
        }
        if (this._npcDeadEffect == NPCCtrl.NPCDeadEffect.Explosion)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(base.transform.position, 3f);
        }
    }

    /// <summary>
    /// Default seconds a Defence-mode corpse lies before sinking; ground blood lifetime is set one
    /// second shorter.
    /// </summary>
    [HideInInspector]
    public static float _afterDeadDownTime = 6f;

    private bool _bNowPause;

    /// <summary>
    /// When true, Awake skips the difficulty speed scaling of the agent and chase speed.
    /// </summary>
    public bool _isOriginSpeed;

    public bool _isGoldType;

    public GameObject _bodyModel;

    public Material[] _bodyMaterial;

    private SkinnedMeshRenderer _mobRenderer;

    public NPCCtrl.NPCType _npcType;

    public NPCCtrl.NPCLookType _npcLookType;

    private DefenceMgr.DefenceMobType _defenceModeType;

    public GameObject _lookTypeEffect;

    private Transform[] _looktypeEffectTR;

    public NPCCtrl.NPCSense _npcSense;

    public NPCCtrl.NPCResponse _npcResponse;

    public NPCCtrl.NPCDeadEffect _npcDeadEffect;

    public NPCCtrl.NPCState _startState;

    /// <summary>
    /// Cleared by the init methods so SetStartState acts once on the next Update.
    /// </summary>
    private bool _startStateSet;

    public NPCCtrl.NPCAwakePattern _eAwakePattern;

    public bool _chaseWife;

    /// <summary>
    /// Waypoints: index 0 start, 1 end, then the extra positions, filled by InitAIInfo.
    /// </summary>
    [HideInInspector]
    public stTargetPointInfo[] _arrTargetPointInfo;

    public GameObject _startPointObject;

    public GameObject _endPointObject;

    public bool _loopMoving;

    public GameObject[] _exPositionArr;

    public GameObject _footMarkObject;

    public GameObject _leftFoot;

    public GameObject _rightFoot;

    /// <summary>
    /// Footprint ring pool, null when InitFootMakrPool chose a count of zero.
    /// </summary>
    private GameObject[] _footMarkPool;

    /// <summary>
    /// Index of the last mark handed out, -1 before the first.
    /// </summary>
    private int _currentFootMarkPoolIndex;

    private int _npcID;

    [HideInInspector]
    public NPCActionCtrl _actionCtrl;

    [HideInInspector]
    public bool _isDead;

    private float _deadTime;

    private bool _nowRebirth;

    private Vector3 _rebirthPosition;

    private NPCCtrl.RagdollSettingInfo _afterDeadRagdollInfo;

    [HideInInspector]
    public Animator _animator;

    [HideInInspector]
    public Transform _npcTr;

    [HideInInspector]
    public NavMeshAgent _nvAgent;

    /// <summary>
    /// True when movement was stopped on purpose, so Resume does not restart it.
    /// </summary>
    private bool _bNVAgentStop;

    /// <summary>
    /// Unscaled agent values, multiplied by the game speed to give the live values.
    /// </summary>
    private NPCCtrl.NVAgentInfo _nvAgentPureInfo;

    public GameObject[] _spellEffectObjects;

    public GameObject _underShadow;

    public GameObject _stoneAreaObject;

    public Rigidbody[] _rbody;

    public GameObject _headModel;

    private Rigidbody _headRbody;

    /// <summary>
    /// Head rigidbody mass, drag and angularDrag stored as x, y and z.
    /// </summary>
    private Vector3 _firstHeadRbodyInfo;

    private NPCCtrl.HeadArrowArrCtrl _headArrowsCtrl;

    /// <summary>
    /// Remaining damage-pause seconds; above 0 means paused.
    /// </summary>
    private float _damagePause;

    private bool _bBloodDecalCreated;

    public GameObject _bloodEffect;

    private ParticleSystem _bloodEffectPS;

    public GameObject _bloodDecal;

    public GameObject _bloodEffectDirection;

    private ParticleSystem _bloodEffectDirectionPS;

    public GameObject _bloodEffectDirectionGround;

    private ParticleSystem _bloodEffectDirectionGroundPS;

    public GameObject _weakHeadBloodEffectGround;

    private ParticleSystem _weakHeadBloodEffectGoundPS;

    public GameObject _blackBlood;

    private ParticleSystem _blackBloodPS;

    private Vector3 _blackBloodFirstPosition;

    private MyUtil.ChangeValueWithTimeRatioInfo _afterDeadDown;

    private MyUtil.ChangeValueWithTimeRatioInfo _rebirthComplete;

    /// <summary>
    /// Seconds left before the corpse's next step, counted down only while no rebirth is pending.
    /// </summary>
    private float _afterDeadTimer;

    /// <summary>
    /// Collider object supplied through SetUnderCollider; it is switched off on death and on again
    /// on respawn or rebirth.
    /// </summary>
    private GameObject _underCollider;

    private const float _explosionRange = 3f;

    private const float _easyHeadScale = 1.5f;

    private LineOfSight _lineOfSight;

    private NPCCtrl.NoticeNPCDie _NoticeNPCDie;

    public GameObject _npcModel;

    private HornCtrl _hornCtrl;

    private bool _nowCasting;

    private NPCCtrl.SpellTargetInfo _spellTargetInfo;

    public float _chaseSpeed = 2f;

    public float _sleepTime = 2f;

    public bool _viewSight = true;

    public NPCCtrl.ChaseTargetInfo _defenceChaseTargetInfo;

    /// <summary>
    /// -1 means no kill has been recorded since the last reset.
    /// </summary>
    private int _deadID = -1;

    /// <summary>
    /// Unscaled animation speed, reapplied times the game speed after pauses and speed changes.
    /// </summary>
    private float _beforeAniSpeed = 1f;

    private float _afterDeadBloodDecalScale = 1f;

    /// <summary>
    /// One counter per SpecialEffectType value, so that enum must have at most 13 values.
    /// </summary>
    private int[] _debufStateInfoArr = new int[13];

    public enum NPCAwakePattern
    {
        Patrol,
        Vigilance,
        Gaze
    }

    public enum NPCDeadCause
    {
        Arrow,
        Explosion
    }

    public enum NPCDeadEffect
    {
        None,
        Stone,
        Explosion
    }

    public enum NPCLookType
    {
        Normal,
        Small,
        Big,
        Leader,
        Sense,
        Stone
    }

    public enum NPCResponse
    {
        None,
        Stop,
        StopAndSee,
        Go,
        Resurrection
    }

    /// <summary>
    /// Values line up as bit flags: SightAndHearing (3) contains both Sight (1) and Hearing (2).
    /// </summary>
    public enum NPCSense
    {
        None,
        Sight,
        Hearing,
        SightAndHearing
    }

    public enum NPCState
    {
        Sleep,
        Wakening,
        Awake,
        Think,
        Find,
        Chase,
        Attack,
        Spell,
        Damage,
        Die,
        Dead
    }

    /// <summary>
    /// Start and End match the two fixed waypoint slots, and Max equals their count.
    /// </summary>
    public enum NPCTargetIdx
    {
        Start,
        End,
        Max
    }

    public enum NPCType
    {
        Normal,
        WeakHead
    }

    public delegate void NoticeNPCDie(int npcID);

    private struct RagdollSettingInfo
    {
        public float waitTime;

        public bool isEnable;

        public Vector3 forceV3;
    }

    public struct NVAgentInfo
    {
        public float speed;

        public float acceleration;

        public float angularSpeed;

        public Vector3 velocity;
    }

    public enum SpellTargetType
    {
        NPC,
        PC,
        Land
    }

    /// <summary>
    /// Spawn route for Defence mode. Reset copies the given positions into a buffer that is created
    /// with two slots on first use and reused on later resets. A null array means no targets.
    /// </summary>
    public struct ChaseTargetInfo
    {
        public int targetCount;

        public int currentTargetIdx;

        public Vector3[] targetPositions;

        public void Reset(Vector3[] targetArr)
        {
            this.currentTargetIdx = 0;
            if (this.targetPositions == null)
            {
                this.targetPositions = new Vector3[2];
            }
            if (targetArr == null)
            {
                this.targetCount = 0;
            }
            else
            {
                this.targetCount = targetArr.Length;
                for (int i = 0; i < this.targetCount; i++)
                {
                    this.targetPositions[i] = targetArr[i];
                }
            }
        }
    }

    /// <summary>
    /// Held by value in NPCCtrl, so its methods must be called on the field itself; a copy would
    /// hold its own index.
    /// </summary>
    public struct HeadArrowArrCtrl
    {
        public GameObject[] headArrows;

        private int currentIdx;

        /// <summary>
        /// Creates the three-slot ring only once, so a later call keeps the existing arrows and
        /// index.
        /// </summary>
        public void Init()
        {
            if (this.headArrows == null)
            {
                this.headArrows = new GameObject[3];
                for (int i = 0; i < this.headArrows.Length; i++)
                {
                    this.headArrows[i] = null;
                }
                this.currentIdx = 0;
            }
        }

        /// <summary>
        /// Destroys every stuck arrow and restarts the ring at slot 0.
        /// </summary>
        public void Clear()
        {
            if (this.headArrows != null)
            {
                for (int i = 0; i < this.headArrows.Length; i++)
                {
                    this.DeleteArrow(i);
                }
            }
            this.currentIdx = 0;
        }

        public void SetParent(Transform parent)
        {
            if (this.headArrows != null)
            {
                for (int i = 0; i < this.headArrows.Length; i++)
                {
                    if (this.headArrows[i] != null)
                    {
                        this.headArrows[i].transform.SetParent(parent);
                    }
                }
            }
        }

        /// <summary>
        /// Frees the slot at the current index before reusing it, then advances. With three slots
        /// the fourth arrow replaces the first.
        /// </summary>
        public void AddArrow(GameObject arrow)
        {
            this.Init();
            this.DeleteArrow(this.currentIdx);
            this.headArrows[this.currentIdx] = arrow;
            this.currentIdx = (this.currentIdx + 1) % this.headArrows.Length;
        }

        /// <summary>
        /// Deactivates before Destroy so the arrow vanishes this frame, because Destroy completes
        /// later in the frame.
        /// </summary>
        public void DeleteArrow(int idx)
        {
            if (this.headArrows != null && this.headArrows[idx] != null)
            {
                this.headArrows[idx].SetActive(false);
                UnityEngine.Object.Destroy(this.headArrows[idx]);
                this.headArrows[idx] = null;
            }
        }
    }

    public struct SpellTargetInfo
    {
        public Vector3 position;

        public NPCCtrl.SpellTargetType targetType;

        /// <summary>
        /// -1 means no resurrection target; NowResurrectionSpell and CancelResurrection test this.
        /// </summary>
        public int targetID;
    }
}
