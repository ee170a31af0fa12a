/*
 * One step of an AnimHelper combination: Func gets the progress 0..1 of the time window from
 * Start to End seconds after the combination began.
 */
using System;

public class RT_UIAnimComb
{
	public Action<float> Func;
	public float Start;
	public float End;

	public RT_UIAnimComb(Action<float> _func, float _start, float _end)
	{
		Func = _func;
		Start = _start;
		End = _end;
	}
}
