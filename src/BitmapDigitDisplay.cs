using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a number with digit sprites, one image a digit from the left; unused images are hidden.
/// </summary>
public class BitmapDigitDisplay : MonoBehaviour
{
	public Sprite[] DigitSprites;
	public Image[] DigitImages;

	private int _value;
	public int Value
	{
		get { return _value; }
		set
		{
			_value = value;
			string digits = value.ToString();
			for (int i = 0; i < DigitImages.Length; i++)
			{
				DigitImages[i].gameObject.SetActive(i < digits.Length);
				if (i < digits.Length)
				{
					DigitImages[i].sprite = DigitSprites[digits[i] - '0'];
				}
			}
		}
	}
}
