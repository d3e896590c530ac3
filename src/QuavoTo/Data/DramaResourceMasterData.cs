/*
 * Turns one resource map from a server reply into an object with its name, address and hash;
 * Unpack walks the map's pairs and copies each known key.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// A downloadable resource of a drama: a map {name, url, hash}.
	/// </summary>
	public class DramaResourceMasterData
	{
		public string Name { get; set; }
		public string Url { get; set; }
		public string Hash { get; set; }

		public static DramaResourceMasterData Unpack(MessagePackObject obj)
		{
			DramaResourceMasterData resource = new DramaResourceMasterData();
			// Keys other than these three are skipped, and a key the map lacks leaves its property
			// null.
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> data in obj.AsDictionary())
			{
				switch (data.Key.AsString())
				{
					case "name":
						resource.Name = data.Value.AsString();
						break;
					case "url":
						resource.Url = data.Value.AsString();
						break;
					case "hash":
						resource.Hash = data.Value.AsString();
						break;
				}
			}
			return resource;
		}
	}
}
