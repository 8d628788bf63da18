/*
 * Holds back mobs at a fence until enough of them pile up to break it. Each mob whose child
 * collider is tagged Mob_Under is recorded once by ID. Its NavMesh agent is halted, and it is
 * subscribed for death notices. The running count picks a damage or break animation trigger.
 * NPCDie lowers the count and stops the animation at zero. EventFenceBrokeEnd marks the fence
 * broken, resumes every recorded mob and drops their death subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class FenceCtrl : MonoBehaviour {
    private List<int> _collisionNPCList;
    private Animator _animator;

    private int _collCount;
    private bool _isBroken;
	// Use this for initialization
	void Start () {
        _collisionNPCList = new List<int>();
        _animator = gameObject.GetComponent<Animator>();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// Returns true only when the ID is not yet listed, so a mob re-entering the trigger is counted
    /// once.
    /// </summary>
    private bool NewCollNPC(int npcID)
    {
        for (int i = 0; i < _collisionNPCList.Count; i++) {
            if (_collisionNPCList[i] == npcID)
                return false;
        }
        return true;
    }

    private void EventFenceBrokeEnd()
    {
        _isBroken = true;
        for (int i = 0; i < _collisionNPCList.Count; i++) {
            NPCCtrl npcCtrl = InGameMgr.instance.GetNPCCtrl(_collisionNPCList[i]);
            if (npcCtrl._nvAgent.enabled) {
                npcCtrl._nvAgent.isStopped = false;
            }
            npcCtrl.RemoveNoticeNPCDie(NPCDie);
        }
    }

    public void NPCDie(int npcID)
    {
        // Example: three mobs arrive and one dies, leaving the count at 2, so tStop waits until
        // the rest die too.
        _collCount--;
        _collisionNPCList.Remove(npcID);
        InGameMgr.instance.GetNPCCtrl(npcID).RemoveNoticeNPCDie(NPCDie);
        if (_collCount <= 0) {
            _animator.SetTrigger(Animator.StringToHash("tStop"));
        }
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (!_isBroken) {
            if (coll.gameObject.CompareTag("Mob_Under")) {
                GameObject go = coll.gameObject.transform.parent.gameObject;
                NPCCtrl npc = go.GetComponent<NPCCtrl>();
                if (NewCollNPC(npc.GetID())) {
                    _collisionNPCList.Add(npc.GetID());
                    npc.AddNoticeNPCDie(NPCDie);
                    _collCount++;

                    if (npc._nvAgent.enabled) {
                        npc._nvAgent.isStopped = true;
                    }

                    // The first and second distinct mobs fire tDamage, and the third (count 3)
                    // fires tBroken.
                    if (_collCount > 2) {
                        _animator.SetTrigger(Animator.StringToHash("tBroken"));
                    }
                    else {
                        _animator.SetTrigger(Animator.StringToHash("tDamage"));
                    }
                }
            }
        }
    }
}
