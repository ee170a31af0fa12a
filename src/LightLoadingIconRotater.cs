/*
 * Spins this object about its Z axis at 180 degrees per second, one full turn every two seconds.
 */
using UnityEngine;

//

public class LightLoadingIconRotater : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		transform.localEulerAngles -= new Vector3(0, 0, 180) * Time.deltaTime;
	}
}
