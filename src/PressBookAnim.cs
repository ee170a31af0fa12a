using UnityEngine;
using UnityEngine.UI;

//  Book cover on the main screen: presses and opens like a shop item

public class PressBookAnim : ShopItemStates {

	public RectTransform UpdatesWeeklyBlockTF;
	public RectTransform FinishMarkBlockTF;
	public RectTransform LockVIPBlockTF;
	public RectTransform LockRegularBlockTF;
	public RectTransform NewBlockTF;

	public Text ProgressLabel;
	public Text NewLabel;
	public Text UpdWeeklyLabel;

	public Image CoverImg;
	public Image BorderImg;
}
