/*
 * Plain data: a waiting flag, a check timer, a target time and a text label.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UINearestBookTimer {

	public bool WaitingUserExitBook;

	public float CheckTimer;

	public DateTime UpdateTime;

	public Text TxtComp;

}
