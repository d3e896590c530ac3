/*
 * Parse walks the text line by line. A line that matches Call becomes a character call, a block
 * command or a FuncCommand, and any other line becomes a ContentCommand. The blocks list is a
 * stack of open if and choice starts, and each closing command links its end to the start and to
 * every branch or option gathered on it. Add gives each command an Id equal to its 1-based
 * position in the list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace QuavoTo.V1
{
	/// <summary>
	/// Reads a V1 script, one command a line: "Name: text" (empty name: narration), "func(args)",
	/// "Character.func(args)", and the block calls if/elif/else/endif and choice/option/restart/endchoice.
	/// Lines starting with "//" are comments. Returns null for a line it can't read or an unbalanced block.
	/// </summary>
	public static class CommandParser
	{
		/// <summary>
		/// Group 1 is the name, group 2 an optional member after a dot, and group 3 everything
		/// between the first "(" and the last ")". For Amy.say("a(b)") that gives Amy, say and
		/// "a(b)".
		/// </summary>
		static readonly Regex Call = new Regex(@"^([A-Za-z_]\w*)(?:\.([A-Za-z_]\w*))?\s*\((.*)\)$");

		public static List<Command> Parse(string text)
		{
			if (text == null)
				return null;
			var commands = new List<Command>();
			var blocks = new List<CommandV1>();	// open ConditionStart/ChoiceStart, innermost last
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.Trim();
				// Trim drops indentation and the trailing "\r" of CRLF text, so both kinds of line
				// ending read alike.
				if (line.Length == 0 || line.StartsWith("//"))
					continue;
				Match m = Call.Match(line);
				if (!m.Success)
				{
					// Only the first colon splits, so "Ann: at 3:00" gives NickName "Ann" and Text
					// "at 3:00". A line with no colon makes the whole parse null.
					int colon = line.IndexOf(':');
					if (colon < 0)
						return null;
					Add(commands, new ContentCommand { NickName = line.Substring(0, colon).Trim(), Text = line.Substring(colon + 1).Trim() });
					continue;
				}
				string name = m.Groups[1].Value;
				string inner = m.Groups[3].Value.Trim();
				List<string> args = SplitArgs(inner);
				if (m.Groups[2].Success)
				{
					Add(commands, new CharacterCommand { Name = name, FuncName = m.Groups[2].Value, Args = args });
					continue;
				}
				// Closers look only at the innermost open block, so an option inside an if that is
				// nested in a choice returns null.
				CommandV1 top = blocks.Count > 0 ? blocks[blocks.Count - 1] : null;
				switch (name)
				{
				// wait(1.5, input) gives Time 1.5 and WaitForInput true; a missing or unreadable
				// time gives 0.
				case "wait":
					Add(commands, new WaitCommand {
						Time = args.Count > 0 ? ParseFloat(args[0]) : 0f,
						WaitForInput = args.Count > 1 && args[1] == "input" });
					break;
				case "clear":
					Add(commands, new ClearCommand());
					break;
				case "purchase":
					Add(commands, new PurchaseCommand { key = args.Count > 0 ? args[0] : null });
					break;
				case "set":
					// set keeps the whole trimmed text inside the parentheses, commas and quotes
					// included.
					Add(commands, new SetExpressionCommand { Expression = inner });
					break;
				case "if":
					var conditionStart = new ConditionStartCommand();
					Add(commands, conditionStart);
					blocks.Add(conditionStart);
					// The if's own expression becomes the first ConditionCommand, placed right
					// after the start.
					AddCondition(commands, conditionStart, inner);
					break;
				case "elif":
				case "else":
					if (!(top is ConditionStartCommand))
						return null;
					// else is stored as a condition with an empty expression.
					AddCondition(commands, (ConditionStartCommand)top, name == "else" ? string.Empty : inner);
					break;
				case "endif":
					if (!(top is ConditionStartCommand))
						return null;
					var conditionEnd = new ConditionEndCommand { Clear = inner == "clear" };
					Add(commands, conditionEnd);
					((ConditionStartCommand)top).conditionEnd = conditionEnd;
					foreach (ConditionCommand c in ((ConditionStartCommand)top).conditions)
						c.conditionEnd = conditionEnd;
					blocks.RemoveAt(blocks.Count - 1);
					break;
				case "choice":
					var choiceStart = new ChoiceStartCommand { useObjects = inner == "objects" };
					Add(commands, choiceStart);
					blocks.Add(choiceStart);
					break;
				case "option":
					if (!(top is ChoiceStartCommand))
						return null;
					var choice = new ChoiceCommand { Text = inner.Replace("\"", "") };
					Add(commands, choice);
					((ChoiceStartCommand)top).choices.Add(choice);
					break;
				case "restart":
					// Unlike option, restart searches the whole stack, so it still works inside an
					// if that is nested in the choice.
					var enclosing = blocks.FindLast(b => b is ChoiceStartCommand) as ChoiceStartCommand;
					if (enclosing == null)
						return null;
					Add(commands, new ChoiceRestartCommand { choiceStart = enclosing });
					break;
				case "endchoice":
					if (!(top is ChoiceStartCommand))
						return null;
					var choiceEnd = new ChoiceEndCommand { Clear = inner == "clear" };
					Add(commands, choiceEnd);
					((ChoiceStartCommand)top).choiceEnd = choiceEnd;
					foreach (ChoiceCommand c in ((ChoiceStartCommand)top).choices)
						c.choiceEnd = choiceEnd;
					blocks.RemoveAt(blocks.Count - 1);
					break;
				default:
					Add(commands, new FuncCommand { Name = name, Args = args });
					break;
				}
			}
			// An if or choice still open at the end makes the result null.
			return blocks.Count == 0 ? commands : null;
		}

		static void Add(List<Command> commands, Command command)
		{
			commands.Add(command);
			// Id is set after the command is added, so the first command gets Id 1.
			command.Id = commands.Count;
		}

		static void AddCondition(List<Command> commands, ConditionStartCommand start, string expression)
		{
			var condition = new ConditionCommand { Expression = expression };
			Add(commands, condition);
			start.conditions.Add(condition);
		}

		/// <summary>Splits at commas outside double quotes; each argument is trimmed and its quotes dropped.</summary>
		static List<string> SplitArgs(string inner)
		{
			var args = new List<string>();
			// Empty parentheses give no arguments rather than one empty string.
			if (inner.Length == 0)
				return args;
			var arg = new StringBuilder();
			bool quoted = false;
			foreach (char ch in inner)
			{
				// A quote flips the quoted state but stays in the buffer until the argument ends,
				// so "a,b", c gives a,b and c.
				if (ch == '"')
					quoted = !quoted;
				if (ch == ',' && !quoted)
				{
					args.Add(arg.ToString().Trim().Replace("\"", ""));
					arg.Clear();
				}
				else
				{
					arg.Append(ch);
				}
			}
			args.Add(arg.ToString().Trim().Replace("\"", ""));
			return args;
		}

		static float ParseFloat(string s)
		{
			float v;
			// Invariant culture reads "1.5" the same in every locale; unreadable text gives 0.
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
		}
	}
}
