/*
 * Fills one key/value row of a dialog list: Set writes both texts and the row's minimum layout
 * width, which defaults to 800.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogKeyValueText : JALRERA.UI.ContentChildren<DialogKeyValueText>
{
	[SerializeField] Text _txtKey;
	[SerializeField] Text _txtValue;
	[SerializeField] LayoutElement _layoutElement;

	/// <summary>
	/// キーと値を表示し、最小幅を設定する
	/// </summary>
	public void Set(string key, string value, int width = 800)
	{
		_txtKey.text = key;
		_txtValue.text = value;
		_layoutElement.minWidth = width;
	}
}
