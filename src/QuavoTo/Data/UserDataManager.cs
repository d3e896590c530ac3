using System.Collections.Generic;
using System.Text.Json;
using MsgPack;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// The user's data: the status the server keeps (UserStatus, null until a reply brings it), the bonuses it
	/// granted, local product stock, and the settings kept on this device (UserLocal, in PlayerPrefs).
	/// </summary>
	public class UserDataManager : SingletonMonoBehaviour<UserDataManager>
	{
		private const string USER_LOCAL_KEY = "UserLocal";

		/// <summary>The development environment: headers are tinted.</summary>
		public bool UseDev;

		public UserStatus UserStatus { get; private set; }
		public Dictionary<string, int> LoginBonus { get; private set; } = new Dictionary<string, int>();
		public Dictionary<string, int> EpisodeBonus { get; private set; } = new Dictionary<string, int>();
		public Dictionary<int, int> LocalProducts { get; private set; } = new Dictionary<int, int>();

		private UserLocal m_userLocal;
		public UserLocal UserLocal
		{
			get
			{
				if (m_userLocal == null)
				{
					string json = PlayerPrefs.GetString(USER_LOCAL_KEY, null);
					m_userLocal = string.IsNullOrEmpty(json) ? new UserLocal() : JsonSerializer.Deserialize<UserLocal>(json);
				}
				return m_userLocal;
			}
		}

		public void SaveUserLocalData()
		{
			PlayerPrefs.SetString(USER_LOCAL_KEY, JsonSerializer.Serialize(UserLocal));
			PlayerPrefs.Save();
		}

		public void SetCharacterName(string name)
		{
			if (UserStatus != null)
			{
				UserStatus.NickName = name;
			}
			// The story's {PlayerName}.
			GameManager.Instance.PlayerName = name;
		}

		/// <summary>050001: {identifier, language_id, nickname, ruby, ticket, point}.</summary>
		public void ResponseUserStatusRequest(MessagePackObject obj)
		{
			UserStatus = UserStatus.Unpack(obj);
		}

		/// <summary>010001: {login_bonus: {asset name: amount, ...}, ...}; empty when none was granted.</summary>
		public void ResponseLoginBonus(MessagePackObject obj)
		{
			MessagePackObject bonus;
			LoginBonus = obj.AsDictionary().TryGetValue("login_bonus", out bonus) ? UnpackAmounts(bonus) : new Dictionary<string, int>();
		}

		/// <summary>050017: {asset name: amount, ...} earned at the end of an episode.</summary>
		public void ResponseEpisodeBonus(MessagePackObject obj)
		{
			EpisodeBonus = UnpackAmounts(obj);
		}

		private static Dictionary<string, int> UnpackAmounts(MessagePackObject obj)
		{
			var amounts = new Dictionary<string, int>();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> data in obj.AsDictionary())
			{
				amounts[data.Key.AsString()] = data.Value.AsInt32();
			}
			return amounts;
		}
	}

	/// <summary>
	/// The user's status on the server.
	/// </summary>
	public class UserStatus
	{
		public string identifier { get; set; }
		public int LanguageId { get; set; }
		public string NickName { get; set; }
		public int Ruby { get; set; }
		public int TicketNum { get; set; }
		public int Point { get; set; }

		public static UserStatus Unpack(MessagePackObject obj)
		{
			UserStatus status = new UserStatus();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> data in obj.AsDictionary())
			{
				MessagePackObject value = data.Value;
				switch (data.Key.AsString())
				{
					case "identifier":
						status.identifier = value.AsString();
						break;
					case "language_id":
						status.LanguageId = value.AsInt32();
						break;
					case "nickname":
						status.NickName = value.AsString();
						break;
					case "ruby":
						status.Ruby = value.AsInt32();
						break;
					case "ticket":
						status.TicketNum = value.AsInt32();
						break;
					case "point":
						status.Point = value.AsInt32();
						break;
				}
			}
			return status;
		}
	}

	/// <summary>
	/// Settings kept on this device.
	/// </summary>
	public class UserLocal
	{
		/// <summary>Set when the player makes a choice; a "choice" metric clears it.</summary>
		public bool IsChoiced { get; set; }
		public float DialogBoxAlpha { get; set; } = 1f;
		public long LastPopupReviewAt { get; set; }
		public bool IsReviewed { get; set; }
		public List<int> DownloadFirstDramaIds { get; set; } = new List<int>();

		public bool IsDownloadFirst(int dramaId)
		{
			return DownloadFirstDramaIds.Contains(dramaId);
		}

		public void SetDownloadFirstFlg(int dramaId, bool flg)
		{
			DownloadFirstDramaIds.Remove(dramaId);
			if (flg)
			{
				DownloadFirstDramaIds.Add(dramaId);
			}
		}
	}

	/// <summary>
	/// Kinds of the user's assets.
	/// </summary>
	public class UserAsset
	{
		public enum UserAssetType
		{
			RUBY,
			TICKET,
			POINT,
		}
	}

	/// <summary>
	/// The per-drama save that UserStorySaveRequest sends as 050015.
	/// </summary>
	public class UserDramaSaveData
	{
		public bool IsDirty { get; set; }
		public int DramaId { get; set; }
		public string NickName { get; set; }
	}
}
