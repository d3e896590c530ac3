/*
 * Banner entry driven by its Data dictionary. Init loads the banner image from the drama or
 * episode master data, and OnClick sends the click analytics record before opening the matching
 * pages.
 */
using RuntimeEngine;
using UnityEngine;

namespace QuavoTo
{
	public class ScrollSliderItem : GNUIComponent
	{
		[SerializeField]
		private RawImageDownloader RawImage;

		public override void Init()
		{
			base.Init();
			
			if (Data != null && Data.ContainsKey("DramaMasterData"))
			{
				var DramaMasterData = (DramaMasterData)Data["DramaMasterData"];
				RawImage.LoadImage(DramaMasterData.GetUrl(ImageType.banner));
			}
			// If both keys are present both images load, and the episode banner is requested last.
			if (Data != null && Data.ContainsKey("EpisodeMasterData"))
			{
				var EpisodeMasterData = (EpisodeMasterData)Data["EpisodeMasterData"];
				RawImage.LoadImage(EpisodeMasterData.GetUrl(ImageType.banner));
			}

		}

		public void OnClick()
		{
			if (Data != null && Data.ContainsKey("UserClickBehavior"))
			{
				var UserClickBehavior = (UserClickBehavior) Data["UserClickBehavior"];
				AnalyticsHelper.PushData(UserClickBehavior);
			}
			if (Data != null && Data.ContainsKey("DramaMasterData"))
			{
				var DramaMasterData = (DramaMasterData)Data["DramaMasterData"];
				UIManager.OpenDramaPage(DramaMasterData.DramaId);
			}
			if (Data != null && Data.ContainsKey("EpisodeMasterData"))
			{
				var EpisodeMasterData = (EpisodeMasterData)Data["EpisodeMasterData"];
				// The drama page opens before the episode page.
				UIManager.OpenDramaPage(EpisodeMasterData.DramaId);
				UIManager.OpenEpisodePage(EpisodeMasterData.EpisodeId);
			}
		}
	}
}
