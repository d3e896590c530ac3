/*
 * Carries an expression that the command thread assigns to save data when shown.
 */
using UnityEngine;

namespace QuavoTo.V1
{
	public class SetExpressionCommand : CommandV1 {
		public string			Expression;
		public override string ToString ()
		{
			string ret = "ID : " + Id + " ";
			ret += "SET EXPRESSION : " + Expression + " ";
			return ret;
		}
	}
}
