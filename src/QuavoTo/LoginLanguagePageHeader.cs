/*
 * Header for the login language page with only GNUIHeader's inherited behavior.
 */
#pragma warning disable 414
using RuntimeEngine;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class LoginLanguagePageHeader : GNUIHeader
	{	
	}
}
#pragma warning restore 414
