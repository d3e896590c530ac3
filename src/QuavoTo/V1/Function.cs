/*
 * Data-only command types for speech, function calls, purchases and waits, each giving a one-line
 * debug label with its id. Content and function commands do nothing in Execute; the command thread
 * reads their fields instead.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoTo.V1
{
	public class ContentCommand : CommandV1 {
		public string NickName;
		public string Text;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			if (string.IsNullOrEmpty (NickName) == true) {
				ret += "NARRATOR:";
			} else {
				ret += NickName + ":";
			}
			ret += Text;
			return ret;
		}
		public override void Execute (CommandEngine engine)
		{
			// do nothing
		}
	}
	
	public class FuncCommand : CommandV1
	{
		public string	Name;
		public List<string> Args;
		public override void Execute (CommandEngine engine)
		{
			// do nothing
		}
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += Name + "(";
			int index = 0;
			// Args must be non-null; arguments are joined by commas with no spaces, so a call
			// reads move(a,b).
			foreach (string arg in Args) {
				if (index > 0)
					ret += ",";
				ret += arg;
				++index;
			}
			ret += ")";
			return ret;
		}
	} // end class FuncCommand
	
	public class PurchaseCommand : CommandV1
	{
		public float Time;
		public string key;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "PURCHASE " + key ;
			return ret;
		}
	} // end class PurchaseCommand
	
	public class WaitCommand : CommandV1
	{
		public float 	Time;
		public bool 	WaitForInput;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "WAIT " + Time.ToString();
			if (WaitForInput == true) {
				ret += " (WAIT FOR INPUT)";
			}
			return ret;
		}
	}
}
