using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// A batch of server calls: packed is the list of call maps, each with its "id" code and its arguments.
	/// The reply is a map keyed by those codes.
	/// </summary>
	public class ApiRequest
	{
		private readonly List<MessagePackObject> m_calls = new List<MessagePackObject>();

		/// <summary>Adds the call {id, argument: value, ...}.</summary>
		public ApiRequest Add(string id, MessagePackObjectDictionary args = null)
		{
			MessagePackObjectDictionary call = new MessagePackObjectDictionary();
			call.Add(new MessagePackObject("id"), new MessagePackObject(id));
			if (args != null)
			{
				foreach (KeyValuePair<MessagePackObject, MessagePackObject> arg in args)
				{
					call.Add(arg.Key, arg.Value);
				}
			}
			m_calls.Add(new MessagePackObject(call));
			return this;
		}

		virtual public IList<MessagePackObject> packed
		{
			get { return m_calls; }
		}
	}
}
