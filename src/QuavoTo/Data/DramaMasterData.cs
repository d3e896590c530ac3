using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// Position of an image address in a drama's or episode's "images" list.
	/// </summary>
	public enum ImageType
	{
		banner = 4,
	}

	/// <summary>
	/// A drama of the server's master data: a map {drama_id, title, comment, package_name, prologue_episode_id,
	/// images: [address, ...], episodes: [EpisodeMasterData map, ...]}. Unknown keys are ignored.
	/// </summary>
	public class DramaMasterData
	{
		public int DramaId { get; set; }
		public string Title { get; set; }
		public string Comment { get; set; }
		public string PackageName { get; set; }
		public int PrologueEpisodeId { get; set; }
		public List<string> ImageUrls { get; set; } = new List<string>();
		public List<EpisodeMasterData> EpisodeList { get; set; } = new List<EpisodeMasterData>();
		public List<ManifestData> ManifestList { get; set; } = new List<ManifestData>();

		public string GetUrl(ImageType type)
		{
			return GetUrl((int)type);
		}

		/// <summary>The image address at that position, or null when the drama has none there.</summary>
		public string GetUrl(int index)
		{
			return index >= 0 && index < ImageUrls.Count ? ImageUrls[index] : null;
		}

		public static DramaMasterData Unpack(MessagePackObject obj)
		{
			DramaMasterData drama = new DramaMasterData();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> data in obj.AsDictionary())
			{
				MessagePackObject value = data.Value;
				switch (data.Key.AsString())
				{
					case "drama_id":
						drama.DramaId = value.AsInt32();
						break;
					case "title":
						drama.Title = value.AsString();
						break;
					case "comment":
						drama.Comment = value.AsString();
						break;
					case "package_name":
						drama.PackageName = value.AsString();
						break;
					case "prologue_episode_id":
						drama.PrologueEpisodeId = value.AsInt32();
						break;
					case "images":
						foreach (MessagePackObject url in value.AsList())
						{
							drama.ImageUrls.Add(url.AsString());
						}
						break;
					case "episodes":
						foreach (MessagePackObject episode in value.AsList())
						{
							drama.EpisodeList.Add(EpisodeMasterData.Unpack(episode));
						}
						break;
				}
			}
			return drama;
		}
	}
}
