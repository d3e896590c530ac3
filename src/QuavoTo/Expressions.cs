using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QuavoTo
{
	/// <summary>
	/// The script's variables in the save data: integers and strings. Assign takes "name = value", "name += value"
	/// or "name -= value"; Compare takes "a OP b" with == != &lt; &lt;= &gt; &gt;= (an empty expression is true).
	/// A side is a quoted string, a number, a variable, or else the word itself; an unset variable is 0 or
	/// empty, as the other side is a number or not.
	/// </summary>
	public class Expressions
	{
		public Dictionary<string, int> IntVariables = new Dictionary<string, int>();
		public Dictionary<string, string> StringVariables = new Dictionary<string, string>();

		static readonly Regex AssignForm = new Regex(@"^\s*([^\s=+\-]+)\s*(\+=|-=|=)\s*(.*?)\s*$");
		static readonly Regex CompareForm = new Regex(@"^\s*(.*?)\s*(==|!=|<=|>=|<|>)\s*(.*?)\s*$");

		public void Assign(string expression)
		{
			Match m = AssignForm.Match(expression ?? string.Empty);
			if (!m.Success)
				return;
			string name = m.Groups[1].Value, op = m.Groups[2].Value;
			object value = Operand(m.Groups[3].Value) ?? m.Groups[3].Value;
			object old = Operand(name);
			if (op != "=")
			{
				if (value is int && (old == null || old is int))
					value = (old == null ? 0 : (int)old) + (op == "+=" ? (int)value : -(int)value);
				else if (op == "+=")
					value = (old ?? string.Empty).ToString() + value;
				else
					return;
			}
			if (value is int)
			{
				StringVariables.Remove(name);
				IntVariables[name] = (int)value;
			}
			else
			{
				IntVariables.Remove(name);
				StringVariables[name] = (string)value;
			}
		}

		public bool Compare(string expression)
		{
			if (string.IsNullOrWhiteSpace(expression))
				return true;
			Match m = CompareForm.Match(expression);
			if (!m.Success)
			{
				object v = Operand(expression.Trim());
				return v is int ? (int)v != 0 : !string.IsNullOrEmpty((string)v);
			}
			object b = Operand(m.Groups[3].Value) ?? m.Groups[3].Value;
			object a = Operand(m.Groups[1].Value) ?? (b is int ? (object)0 : string.Empty);
			int order = a is int && b is int ? ((int)a).CompareTo((int)b) : string.CompareOrdinal(a.ToString(), b.ToString());
			switch (m.Groups[2].Value)
			{
			case "==": return order == 0;
			case "!=": return order != 0;
			case "<": return order < 0;
			case "<=": return order <= 0;
			case ">": return order > 0;
			default: return order >= 0;
			}
		}

		/// <summary>A quoted string, a number or a set variable's value; null for anything else.</summary>
		object Operand(string token)
		{
			int number;
			string s;
			if (token.Length >= 2 && token[0] == '"' && token[token.Length - 1] == '"')
				return token.Substring(1, token.Length - 2);
			if (int.TryParse(token, out number) || IntVariables.TryGetValue(token, out number))
				return number;
			if (StringVariables.TryGetValue(token, out s))
				return s;
			return null;
		}

		public string ToJson()
		{
			return JsonHelper.ToJson(this);
		}
	}
}
