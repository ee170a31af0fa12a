/*
 * Short forms for finding UI parts: a named child's Text, Image or RectTransform, a transform's
 * own RectTransform or Image, and copies of a transform under its own or a new parent.
 */
using UnityEngine;
using UnityEngine.UI;

public static class HelpUI
{
	public static Text ChildTxt(Transform _parent, string _name)
	{
		return _parent.Find(_name).gameObject.GetComponent<Text>();
	}

	public static Image ChildImg(Transform _parent, string _name)
	{
		return _parent.Find(_name).gameObject.GetComponent<Image>();
	}

	public static RectTransform ChildRTF(Transform _parent, string _name)
	{
		return _parent.Find(_name).gameObject.GetComponent<RectTransform>();
	}

	public static RectTransform RTF(Transform _tf)
	{
		return _tf.gameObject.GetComponent<RectTransform>();
	}

	public static Image Img(Transform _tf)
	{
		return _tf.gameObject.GetComponent<Image>();
	}

	//  The copy keeps the place and size of the source; callers move it afterwards
	public static RectTransform DuplicateTF(RectTransform _tf)
	{
		RectTransform _copy = Object.Instantiate(_tf.gameObject).GetComponent<RectTransform>();
		_copy.SetParent(_tf.parent);
		_copy.anchoredPosition = _tf.anchoredPosition;
		_copy.sizeDelta = _tf.sizeDelta;
		_copy.localScale = _tf.localScale;
		return _copy;
	}

	public static Transform DuplicateTFtoNewParent(Transform _tf, Transform _new_parent)
	{
		Transform _copy = Object.Instantiate(_tf.gameObject).transform;
		_copy.SetParent(_new_parent);
		_copy.localPosition = _tf.localPosition;
		_copy.localScale = _tf.localScale;
		return _copy;
	}
}
