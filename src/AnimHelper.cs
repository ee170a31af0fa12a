/*
 * Runs a combination of timed animation steps as a coroutine. Each frame every step whose window
 * has begun gets its progress; a step gets 1 once at the end of its window and then stops. The
 * finish handler runs once, after the last step has ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimHelper
{
	public static IEnumerator PlanAnimCombination(List<RT_UIAnimComb> _anims, Action _on_finish)
	{
		bool[] _finished = new bool[_anims.Count];
		float _time = 0f;

		while (true)
		{
			bool _all_finished = true;
			for (int i = 0; i < _anims.Count; i++)
			{
				if (_finished[i]) continue;

				RT_UIAnimComb _anim = _anims[i];
				if (_time >= _anim.Start)
				{
					float _duration = _anim.End - _anim.Start;
					float _p = _duration > 0f ? Mathf.Clamp((_time - _anim.Start) / _duration, 0f, 1f) : 1f;
					_anim.Func(_p);
					_finished[i] = _p >= 1f;
				}
				_all_finished = _all_finished && _finished[i];
			}

			if (_all_finished) break;

			yield return null;
			_time += Time.deltaTime;
		}

		if (_on_finish != null) _on_finish();
	}
}
