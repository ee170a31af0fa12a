/*
 * Builds the book screen from the book's UI prefab and hands the book controller's requests on to
 * it. BookUI is the UIBookInfo of the screen built last; building again replaces it.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
	public UIBookInfo BookUI;

	private BookController BookC;

	public void Init(BookController _bc)
	{
		BookC = _bc;
	}

	public void BuildUI(string _book_id)
	{
		if (BookUI != null)
		{
			BookUI.Destroy();
			Destroy(BookUI.gameObject);
		}

		BundlesController _bundles_c = BookC.BC;
		GameObject _ui_go = Instantiate(_bundles_c.GetUIPrefab());
		_ui_go.transform.SetParent(transform);

		BookUI = _ui_go.GetComponent<UIBookInfo>();
		BookUI.Init(_book_id, BookC, _bundles_c.IsUIStandartized());
	}

	public void ChangleLocation(string _l_aid)
	{
		BookUI.ChangleLocation(_l_aid);
	}

	//  Values come in the order of BundlesController.GetBookCurrenciesVars
	public void SetCurrenciesValue(int[] _values)
	{
		for (int i = 0; i < _values.Length; i++)
		{
			BookUI.CurrenciesValues[i].text = _values[i].ToString();
		}
	}

	public void ShowAdditionalInfo(string _text)
	{
		BookUI.ShowNotification(_text);
	}

	public void ShowConsequencesBlock()
	{
		BookUI.ShowConsequencesBlock();
	}

	public void ShowIncreaseResourcesBlock(int _res_id, int _value)
	{
		BookUI.ShowIncreaseResourcesBlock(_res_id, _value);
	}

	public void ShowDialogueFragment(string _name, AJMetaCharacterData _ch, EChEmotion _emotion, string _text, bool _choice)
	{
		BookUI.ShowDialogueFragment(_name, _ch, _emotion, _text, _choice);
	}

	public void BuildDialogEntries(DialogChoice _choice)
	{
		BookUI.BuildDialogEntries(_choice);
	}

	public void ClearDialogEntries()
	{
		BookUI.ClearDialogEntries();
	}

	public void UpdateTimer(int _seconds)
	{
		BookUI.UpdateTimer(_seconds);
	}
}
