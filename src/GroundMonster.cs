/*
 * Enabling schedules InitPop repeatedly, each call starting the Pop coroutine; disabling cancels
 * the schedule.
 */
using UnityEngine;
using System.Collections;
using System;


public class GroundMonster : MonoBehaviour{

	private Animator anim;

	void Start () 
	{
		anim = GetComponent<Animator>();	
	}

	void OnEnable()
	{
		// Integer Range excludes 10, so the interval is 5 to 9 seconds, picked once per enable.
		InvokeRepeating("InitPop", 1f, UnityEngine.Random.Range(5,10));
	}

	void OnDisable()
	{
		CancelInvoke();
	}

	void InitPop()
	{
		StartCoroutine(Pop());
	}

	IEnumerator Pop()
	{
		anim.Play("groundMonsterPopUp");
		yield return new WaitForSeconds(1f);
		anim.Play("groundMonsterIdle");
	}
}
