/*
 * Plays random idle animations on an NPC: one coroutine started in Start loops forever, waiting 2
 * to 9 whole seconds and then firing a random trigger from state_0 to state_(_statesCount-1), but
 * only when _statesCount is positive.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Normal NP Controller Script
/// </summary>
public class NormalNPCScript : MonoBehaviour {


    private Animator _animator;
    public int _statesCount;

    // Use this for initialization
    void Start () {
        _animator = GetComponent<Animator>();
        StartCoroutine(NpcBehaviour());
    }
    IEnumerator NpcBehaviour()
    {
        while(true)
        {
            yield return new WaitForSeconds(Random.Range(2, 10));
            if(_statesCount>0)
            {
                _animator.SetTrigger("state_" + Random.Range(0, _statesCount));
            }
            yield return null;
        }
    }
}
