/*
 * Sets an app id on AppraterScript at start and draws a button that shows the rating popup.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
	private void Start()
	{
		AppraterScript.SharedController().AppId = "YOUR_APP_ID";
	}
	
	private void OnGUI()
	{
		if(GUI.Button(new Rect(10, 70, 100, 60), "ShowPopup"))
		{
			AppraterScript.ShowRaterPopup();
		}
	}
}
