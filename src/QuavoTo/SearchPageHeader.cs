/*
 * Search header that debounces typing into drama search requests. Update restarts a 0.1 second
 * countdown on each text change and, once it runs out with a change pending, sends the text
 * through ApiManager unless it is empty or a request is running; success reloads the search
 * screen's results.
 */
#pragma warning disable 414
using RuntimeEngine;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class SearchPageHeader : GNUIHeader
	{
		[SerializeField]
		private Text InputText;

		private GameObject DramaHistoryContent;
		private string PreviousText;
		private float requestMargin;
		private const float MARGIN = 0.1f;
		private bool Dirty;
		private bool IsRequesting;
		
		private void Start()
		{
			requestMargin = MARGIN;
			PreviousText = InputText.text;
			Dirty = false;
		}

		public void OnBack()
		{
			UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
		}

		public void Update()
		{
			// Example: typing stops at t = 0, the countdown passes below zero near t = 0.1, and
			// the next frame sends the request.
			if (requestMargin < 0 && Dirty)
			{
				requestMargin = 0;
				Dirty = false;
				if(!string.IsNullOrEmpty(InputText.text) && !IsRequesting)
				{
					IsRequesting = true;
					ApiManager.Instance.RequestDramaSearch(InputText.text, ()=>
					{
						IsRequesting = false;
						var screen = (SearchScreen)UIManager.FindScreen("Prefabs/Screens/SearchScreen");
						screen.ClearAndLoadResult();
					}, ()=>
					{
						IsRequesting = false;
					});
				}
			}
			
			if (!string.Equals(PreviousText, InputText.text))
			{
				requestMargin = MARGIN;
				PreviousText = InputText.text;
				Dirty = true;
			}
			
			if (requestMargin >= 0)
				requestMargin -= Time.deltaTime;
		}
	}
}
#pragma warning restore 414
