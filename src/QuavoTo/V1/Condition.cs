/*
 * Command types for condition blocks. A start holds the branch list and the end, each branch holds
 * its expression and the shared end, and the end may reset scene state. ToString gives a one-line
 * debug label with the id.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuavoTo.V1
{
	//	조건 문 블럭의 시작
	public class ConditionStartCommand : CommandV1 {
		public ConditionEndCommand			conditionEnd;
		public List<ConditionCommand>		conditions = new List<ConditionCommand>();
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "CONDITION START";
			return ret;
		}
	}
	//	조건 문 블럭의 종료
	public class ConditionEndCommand : CommandV1 {
		public bool Clear;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "CONDITION END";
			if (Clear == true)
				ret += "(CLEAR)";
			return ret;
		}
	}
	//	조건 문
	public class ConditionCommand : CommandV1 {
		public string			Expression;
		public ConditionEndCommand		conditionEnd;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "CONDITION : " + Expression + " ";
			return ret;
		}
		/// <summary>
		/// Does nothing without an engine; otherwise it moves on to the branch's first command.
		/// </summary>
		public override void Execute (CommandEngine engine)
		{
			if (engine == null)
				return;
			GameManager.Instance.JumpCommand (Id + 1);
		}
	}
}
