/*
 * Turns one episode map from a server reply into an object; DramaMasterData.Unpack calls Unpack
 * for each entry of a drama's episodes list.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// An episode of a drama: a map {episode_id, drama_id, title, images: [address, ...]}.
	/// </summary>
	public class EpisodeMasterData
	{
		public int EpisodeId { get; set; }
		public int DramaId { get; set; }
		public string Title { get; set; }
		public List<string> ImageUrls { get; set; } = new List<string>();

		/// <summary>
		/// With banner = 4, this returns the fifth address, or null when the list holds four or
		/// fewer.
		/// </summary>
		public string GetUrl(ImageType type)
		{
			int index = (int)type;
			return index < ImageUrls.Count ? ImageUrls[index] : null;
		}

		public static EpisodeMasterData Unpack(MessagePackObject obj)
		{
			EpisodeMasterData episode = new EpisodeMasterData();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> data in obj.AsDictionary())
			{
				MessagePackObject value = data.Value;
				switch (data.Key.AsString())
				{
					case "episode_id":
						episode.EpisodeId = value.AsInt32();
						break;
					case "drama_id":
						episode.DramaId = value.AsInt32();
						break;
					case "title":
						episode.Title = value.AsString();
						break;
					case "images":
						// Addresses are appended in the reply's order, so each keeps the position
						// that ImageType names.
						foreach (MessagePackObject url in value.AsList())
						{
							episode.ImageUrls.Add(url.AsString());
						}
						break;
				}
			}
			return episode;
		}
	}
}
