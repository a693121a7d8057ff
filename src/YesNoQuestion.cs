/*
 * Waits for a yes/no answer: SetQuestion clears Answer, WaitForAnswer yields until Answer is set,
 * and SetResultAsBoolean stores 1 or 0.
 */
using System.Collections;
using System.Collections.Generic;
using BattleServer.Remote.Data;
using UnityEngine;
using UnityEngine.UI;

public class YesNoQuestion : MonoBehaviour {
    public string Answer { get; set; }
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetQuestion(RemoteBattleQuestion q)
    {
        // Null means unanswered; the question's content is not used here.
        this.Answer = null;
    }

    public IEnumerator WaitForAnswer()
    {
        yield return new WaitUntil(() => this.Answer != null);
    }

    public void SetResultAsBoolean(bool state)
    {
        this.Answer = state ? "1" : "0";
    }
}
