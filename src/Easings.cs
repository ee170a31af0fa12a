/*
 * Easing curves: map a progress p in 0..1 to an eased progress in 0..1.
 */
public static class Easings
{
	public enum Functions
	{
		Linear,
		QuadraticEaseOut
	}

	public static float Interpolate(float p, Functions function)
	{
		switch (function)
		{
			case Functions.QuadraticEaseOut:
				return QuadraticEaseOut(p);
			default:
				return p;
		}
	}

	public static float QuadraticEaseOut(float p)
	{
		return -(p * (p - 2f));
	}

	public static float CubicEaseIn(float p)
	{
		return p * p * p;
	}
}
