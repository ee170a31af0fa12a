using UnityEngine;
using UnityEngine.UI;

//  Genre row of the main screen: title and the horizontal list of book covers

public class UICategoryPattern : MonoBehaviour
{
	public RectTransform	ContentRTF;
	public RectTransform	BookPatternRTF;
	public Image			TitleBckgImg;
	public Text				TitleLabel;
}
