/*
 * Declares a modal that holds a scroll view, a template button and a character container, with no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo {
	public class CharacterCustomizationUI : GNUIModal {
		[SerializeField]ScrollRect scroll;
		[SerializeField] Button BaseButton;	//ボタンのひな型
		[SerializeField] Transform CharacterContainer;	//custom_baseにアタッチする
	}
}
