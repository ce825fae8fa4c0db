/*
 * A calculator tab that evaluates the typed line in one of five modes, chosen by prefix or
 * content: an MD5 digest ("md5 "), a unit conversion ("c " or any " in "), a currency lookup ("m
 * "), recalling a selected history line, or arithmetic. Arithmetic runs in two steps: GetTokens
 * and ConvertFromInfix turn infix text into space-separated postfix, and EvaluatePostfix reduces
 * it on a stack of doubles. RefreshEquasion recomputes a live preview into result after every
 * consumed key or paste. Evaluate moves a finished result into the static History list, newest at
 * index 0. The selection state (selectedElement, historyOffset, allSelected) drives the copy,
 * delete and drawing methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

namespace Proto.Plugins.Calculator
{
	/// <summary>
	/// One lexical unit: t is its kind and val its text, which is empty for the kind-less
	/// placeholders GetTokens inserts before brackets and letters.
	/// </summary>
	public class Token
	{
		public TokenType t;
		public string val;
		public Token (TokenType t, string val)
		{
			this.t = t;
			this.val = val;
		}
	}

	public class CalcView : Core.Tab
	{
		/// <summary>
		/// Index into History of the highlighted line; -1 means the current input line.
		/// </summary>
		private int selectedElement;
		/// <summary>
		/// Index of the first History entry drawn; it keeps selectedElement inside a window of
		/// maxVisibleItems entries.
		/// </summary>
		private int historyOffset;
		public override string Name {
			get {
				return "Calculator";
			}
		}

		private System.Drawing.Font f = Core.GuiManager.Theme.Fonts ["file"];
		/// <summary>
		/// Shared by every instance and newest-first; changes set Module.SettingsNeedSaving so they
		/// get persisted.
		/// </summary>
		internal static List<string> History;
		/// <summary>
		/// Text shown above the command line; " = ?" is the idle placeholder that Evaluate restores
		/// and DrawView centres specially.
		/// </summary>
		private volatile string result;

		private readonly int maxVisibleItems;

		public override bool GoBackToPrevTab {
			get {
				return false;
			}
		}

		public override bool SavesSession {
			get {
				return true;
			}
		}

		private Core.Controls.CommandLine cmdLine;

		private string[] functions;
		private string[] constants;
		internal static ValueConverter ValueConverter;

		private bool allSelected;
		private static Core.ProtoKeyHandler fd;

		public CalcView () : base ()
		{
			selectedElement = -1;
			historyOffset = 0;
			maxVisibleItems = 4;
			allSelected = false;

			functions = new string[] { "log", "sin", "cos", "lg", "ln", "sqrt" };
			constants = new string[] { "pi", "e" };
	
			cmdLine = new Core.Controls.CommandLine (
				delegate(Core.Utilities.ProtoKey key) {
				if (!char.IsControl (key.Character) ||
					key.Key == Keys.Left ||
					key.Key == Keys.Right ||

					key.Key == Keys.Back ||
					key.Key == Keys.Delete ||
					key.Key == Keys.Home ||
					key.Key == Keys.End) {
					return true;
				}
				return false;
			}
			);
		}

		public void ClearLine ()
		{
			cmdLine.Text = "";
			RefreshEquasion ();
		}

		public void SelectAll ()
		{
			// Toggles; any history navigation clears it again.
			allSelected = !allSelected;
		}

		public override void MouseWheelMove (int delta)
		{
			// Wheel up (positive delta) moves to older entries, wheel down back toward the input
			// line.
			if (delta > 0) {
				HistoryGoBack ();
			} else {
				HistoryGoForward ();
			}
		}

		public void CopyLineToClipboard ()
		{
			try {
				if (allSelected) {
					// History is newest-first, so the copied text lists lines from newest to
					// oldest and ends with the current result.
					string allText = string.Join (Environment.NewLine, History.ToArray ());
					if (allText.Length > 0) {
						allText += Environment.NewLine;
					}
					allText += result;
					Core.Engine.OS.ClipboardSetText (allText);
					Core.Engine.Message = "Whole history copied to clipboard";
					allSelected = false;
				} else {
					string tocopy;
					if (selectedElement == -1) {
						tocopy = result;
					} else {
						tocopy = History [selectedElement];
					}
					Core.Engine.OS.ClipboardSetText (tocopy);
					Core.Engine.Message = "Whole line copied to clipboard";
				}
			} catch {
				Core.Engine.Message = "Blah! Amm... error?";
			}
		}

		public void CopyResultToClipboard ()
		{
			try {
				if (allSelected) {
					List<string> allHistory = new List<string> ();
					foreach (string line in History) {
						// Keeps the text after the last '=' plus the following space, e.g. "2 + 3
						// = 5" gives "5".
						allHistory.Add (line.Substring (line.LastIndexOf ('=') + 2));
					}
					// This overwrites the result field itself with the stripped value.
					result = result.Substring (result.LastIndexOf ('=') + 2);
					allHistory.Add (result.Replace (CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, ""));
					Core.Engine.OS.ClipboardSetText (string.Join (Environment.NewLine, allHistory.ToArray ()));
					Core.Engine.Message = "History results copied to clipboard";
					allSelected = false;

				} else {
					string tocopy;
					if (selectedElement == -1) {
						tocopy = result;
					} else {
						tocopy = History [selectedElement];
					}
					// Only a line with exactly one " = " is reduced to its right side with group
					// separators removed, e.g. "1000*2 = 2,000" copies "2000"; an MD5 digest has
					// no " = " and is copied whole.
					string[] allCopied = tocopy.Split (new string[] { " = " }, StringSplitOptions.RemoveEmptyEntries);
					if (allCopied.Length == 2) {
						tocopy = allCopied [1].Replace (CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
					}

					Core.Engine.OS.ClipboardSetText (tocopy);
					Core.Engine.Message = "Result copied to clipboard";
				}
			} catch {
				Core.Engine.Message = "Blah! Amm... error?";
			}

		}

		public void PasteFromClipboard ()
		{
			// Tabs and line breaks are removed so multi-line clipboard text becomes one input
			// line.
			string paste = System.Windows.Forms.Clipboard.GetText ().Replace ("\t", "").Replace ("\r", "").Replace ("\n", "");

			cmdLine.InsertString (paste);

			RefreshEquasion ();
		}

		private bool GenerateMD5 (string text)
		{
			
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider ();
			byte[] hash = md5.ComputeHash (System.Text.Encoding.UTF8.GetBytes (text));
			// The digest becomes result as 32 lowercase hex characters without the input text; it
			// always returns true, so Evaluate always stores it.
			result = BitConverter.ToString (hash).ToLower ().Replace ("-", "");
			return true;

		}

		public void Evaluate ()
		{
			bool addToHistory = false;
			// Prefix checks run in this order, so "c 5 kg in lb" is handled as a conversion with
			// its prefix removed, while an unprefixed line containing " in " is passed to Convert
			// whole.
			if (cmdLine.Text.StartsWith ("md5 ")) {
				addToHistory = GenerateMD5 (cmdLine.Text.Remove (0, "md5 ".Length));
			} else if (cmdLine.Text.StartsWith ("c ")) {
				addToHistory = Convert (cmdLine.Text.Remove (0, "c ".Length));
			} else if (cmdLine.Text.StartsWith ("m ")) {
				// CheckCurrency returns false; its job writes the history entry itself.
				addToHistory = CheckCurrency (cmdLine.Text.Remove (0, "m ".Length));
			} else if (cmdLine.Text.Contains (" in ")) {
				addToHistory = Convert (cmdLine.Text);
			} else if (selectedElement != -1) {
				// With a history line selected and no mode prefix, Enter copies the expression
				// part (text before the first '=') back into the input line instead of evaluating.
				cmdLine.Text = (History [selectedElement]).Split (new char[] { '=' }) [0].Trim ();
				RefreshEquasion ();
				selectedElement = -1;
				historyOffset = 0;
			} else {
				try {
					// Tokenising, conversion and evaluation errors are swallowed, leaving result
					// and History unchanged.
					result = cmdLine.Text + " = " + EvaluatePostfix (ConvertFromInfix (cmdLine.Text));
					addToHistory = true;
				} catch {
				}
			}

			if (addToHistory) {
				
				History.Insert (0, result);
				Module.SettingsNeedSaving = true;
				cmdLine.Text = "";
				result = " = ?";
			}
		}

		private string EvaluatePostfix (string postfix)
		{
			Stack<double> stack = new Stack<double> ();
			// Collapses double spaces so Split does not produce empty pieces that ParseToDouble
			// would reject.
			postfix = postfix.Replace ("  ", " ");
			foreach (var s in postfix.Split(' ')) {
				switch (s) {
				case "+":
					// Operands are popped in reverse order, so the non-commutative cases pop the
					// right-hand value first: "8 2 -" gives 6.
					stack.Push (stack.Pop () + stack.Pop ());
					break;
				case "-":
					double subtrahend = stack.Pop ();
					stack.Push (stack.Pop () - subtrahend);
					break;
				case "*":
					stack.Push (stack.Pop () * stack.Pop ());
					break;
				case "/":
					double divisor = stack.Pop ();
					stack.Push (stack.Pop () / divisor);
					break;
				case "^":
					double exponent = stack.Pop ();
					stack.Push (Math.Pow (stack.Pop (), exponent));
					break;
				case "%":
					double modulus = stack.Pop ();
					stack.Push (stack.Pop () % modulus);
					break;
				case "ln":
					stack.Push (Math.Log (stack.Pop ()));
					break;
				case "lg":
					// lg is base 2 and log base 10; sin and cos take radians.
					stack.Push (Math.Log (stack.Pop (), 2));
					break;
				case "log":
					stack.Push (Math.Log10 (stack.Pop ()));
					break;
				case "cos":
					stack.Push (Math.Cos (stack.Pop ()));
					break;
				case "sin":
					stack.Push (Math.Sin (stack.Pop ()));
					break;
				case "sqrt":
					stack.Push (Math.Sqrt (stack.Pop ()));
					break;
				default:
					// Every unrecognised piece is read as a number, so an unknown word or an empty
					// piece makes ParseToDouble throw.
					stack.Push (ParseToDouble (s));
					break;
				}
			}
			// Leftover operands mean a malformed expression; an empty stack makes the Pop below
			// throw instead, and callers catch both.
			if (stack.Count > 1) {
				throw new Exception ();
			}
			System.Globalization.NumberFormatInfo nfi =
				Thread.CurrentThread.CurrentCulture.NumberFormat.Clone () as System.Globalization.NumberFormatInfo;
			// Formats with grouping and up to 99 decimals, then trims trailing zeros and a
			// dangling separator: in en-US 1234 becomes "1,234.000…" and then "1,234", and 2.5
			// becomes "2.5".
			nfi.NumberDecimalDigits = 99;
			double result = stack.Pop ();
			string text = result.ToString ("N", nfi);
			string decsep = nfi.NumberDecimalSeparator;
			if (text.Contains (decsep)) {
				text = text.TrimEnd (new char[] { '0' });
			}
			if (text.EndsWith (decsep)) {
				text = text.Remove (text.Length - 1);
			}
			return text;

		}

		public List<Token> GetTokens (string s)
		{
			List<Token> tokens = new List<Token> ();
			TokenType type = TokenType.None;
			string chars = "";
			// Only the first character of the culture's decimal separator counts as part of a
			// number.
			char decimalSep = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator [0];
			foreach (char c in s) {
				if ((c >= '0' && c <= '9') || c == decimalSep) {
					if (type == TokenType.None) {
						chars = c + "";
						type = TokenType.Val;
					} else if (type == TokenType.Val) {
						chars += c;
					}
				} else if (c == '+' || c == '-' || c == '/' || c == '*' || c == '^' || c == '%') {

					// A '+' or '-' with no pending token that is not right after ')' starts a
					// signed number: "2*-3" yields Val "2", Operand "*", Val "-3", whereas "(1)-2"
					// treats '-' as an operator.
					if (c == '+' || c == '-') {
						if (type == TokenType.None) {
							if (tokens.Count == 0 || tokens [tokens.Count - 1].t != TokenType.RightParanthesis) {
								type = TokenType.Val;
								chars = c + "";
								continue;
							}
						}
					}
					// When an operator follows a bracket or another operator, type is None and
					// this adds an empty placeholder, which ConvertFromInfix ignores because it
					// has no case for None.
					tokens.Add (new Token (type, chars));
					chars = c + "";
					type = TokenType.Operand;
					tokens.Add (new Token (type, chars));
					type = TokenType.None;
				} else if (char.IsLetter (c)) {
					// Letters accumulate until they spell a known function or constant, at which
					// point the token is emitted: "sqrt" is checked as s, sq, sqr and matches at
					// sqrt.
					if (type == TokenType.None) {
						tokens.Add (new Token (type, chars));
						chars = (c + "").ToLower ();
						type = TokenType.Function;
					} else if (type == TokenType.Function) {
						chars += (c + "").ToLower ();
					}
					if (type == TokenType.Function) {
						if (Array.IndexOf (functions, chars) != -1) {
							tokens.Add (new Token (type, chars));
							chars = "";
							type = TokenType.None;
						} else if (Array.IndexOf (constants, chars) != -1) {
							type = TokenType.Constant;
							tokens.Add (new Token (type, chars));
							chars = "";
							type = TokenType.None;
						}
					}
				} else if (c == '(') {
					tokens.Add (new Token (type, chars));
					type = TokenType.LeftParanthesis;
					tokens.Add (new Token (type, chars));
					type = TokenType.None;
				} else if (c == ')') {
					tokens.Add (new Token (type, chars));
					type = TokenType.RightParanthesis;
					tokens.Add (new Token (type, chars));
					type = TokenType.None;
				} else if (c == ' ') {
					if (type != TokenType.None) {
						tokens.Add (new Token (type, chars));
						type = TokenType.None;
					}
				} else {
					// Any other character aborts tokenising; callers treat the exception as "?".
					throw new Exception ();
				}
			}
			if (type != TokenType.None) {
				tokens.Add (new Token (type, chars));
			}
			return tokens;
		}

		private string ConvertFromInfix (string infix)
		{
			
			// Spaces are removed first, so the ' ' branch of GetTokens only matters when it is
			// called directly.
			infix = infix.Replace (" ", "");
			List<Token> tokens = GetTokens (infix);

			Queue<string> q = new Queue<string> ();
			Stack<Token> s = new Stack<Token> ();
			foreach (var token in tokens) {
				switch (token.t) {
				case TokenType.Constant:
					switch (token.val) {
					case "pi":
						// Constants are enqueued as culture-formatted text; ParseToDouble later
						// accepts either '.' or ',' as the decimal mark.
						q.Enqueue (Math.PI.ToString ());
						break;
					case "e":
						q.Enqueue (Math.E.ToString ());
						break;
					}
					break;
				case TokenType.Val:
					q.Enqueue (token.val);
					break;
				case TokenType.LeftParanthesis:
					s.Push (token);
					break;
				case TokenType.RightParanthesis:
					// An unmatched ')' empties the stack and Peek throws, which the callers catch.
					while (s.Peek ().t != TokenType.LeftParanthesis) {
						q.Enqueue (s.Pop ().val);
					}
					s.Pop (); //discard left parenthesis
					break;
				case TokenType.Function:
				case TokenType.Operand:
					// Shunting-yard step: pop while the top is not '(' and the incoming token does
					// not outrank it, so equal levels associate left ("1-2-3" becomes "1 2 - 3 -",
					// giving -4). For "sqrt(16)+1", the '+' (level 1) pops sqrt (level 4),
					// producing "16 sqrt 1 +", which gives 5.
					while (s.Count > 0 && s.Peek ().t != TokenType.LeftParanthesis &&
					       !ComparePrecedence (token, s.Peek ())) {
						q.Enqueue (s.Pop ().val);
					}


					s.Push (token);

					break;
				}
			}
			while (s.Count > 0) {
				q.Enqueue (s.Pop ().val);
			}
			return string.Join (" ", q.ToArray ());
		
		}

		private bool ComparePrecedence (Token t1, Token t2)
		{
			// True only when t1 is strictly higher; ConvertFromInfix pops on false, including
			// ties.
			return GetProcedenceLvl (t1) > GetProcedenceLvl (t2);
		}

		private int GetProcedenceLvl (Token t1)
		{
			switch (t1.val) {
			case "+":
			case "-":
				return 1;
			case "/":
			case "*":
			case "%":
				return 2;
			case "^":
				return 3;
			default:
				// Functions bind tightest; any other token such as '(' gets 0.
				if (t1.t == TokenType.Function) {
					return 4;
				}
				return 0;
			}
		}

		private bool Convert (string query)
		{
			// Expects "<value> <unit> in <target>"; the value is the first word and the unit the
			// last word before " in ", and a lone unit means 1. So "5 kg in lb" gives unit "kg",
			// value "5", target "lb".
			string[] elements = query.Split (new string[] { " in " }, StringSplitOptions.RemoveEmptyEntries);
			string res = null;
			if (elements.Length == 2) {
				string[] from = elements [0].Split (new char[] {
					' '
				}, StringSplitOptions.RemoveEmptyEntries);
				if (from.Length > 0) {
					string unit = from [from.Length - 1];
					string val;
					if (from.Length == 1) {
						val = "1";
					} else {
						val = from [0];
					}
					string to = elements [1];
					try {
						// A converter exception leaves res null, so result ends in " = ?" and
						// false is returned.
						res = ValueConverter.ConvertFromTo (unit, to, val);

					} catch {
					}
				}
			}
			result = query + " = " + (res ?? "?");
			return res != null;
		}

		public void HistoryGoBack ()
		{
			// Moves toward older entries; when the selection passes the bottom of the window, the
			// window scrolls: selecting index 4 with offset 0 and 4 visible items raises the
			// offset to 1.
			if (History.Count > selectedElement + 1) {
				selectedElement++;
				if (selectedElement >= historyOffset + maxVisibleItems) {
					historyOffset++;
				}
			}
			allSelected = false;
		}

		public void HistoryGoForward ()
		{
			if (selectedElement > -1) {
				selectedElement--;
				// Reaching -1 returns to the input line; the offset follows the selection so it
				// stays visible.
				if (selectedElement < historyOffset) {
					historyOffset--;
				}
			}
			allSelected = false;
		}

		public void DeleteHistoryEntry ()
		{
			if (allSelected) {
				DeleteAllHistory ();
			} else {
				if (selectedElement != -1) {
					History.RemoveAt (selectedElement);
					Module.SettingsNeedSaving = true;
					// After removing the last entry the selection clamps to the new last one, or
					// to -1 when History is empty.
					if (selectedElement >= History.Count) {
						selectedElement = History.Count - 1;
					}
				}
			}
		}

		public void DeleteAllHistory ()
		{
			History.Clear ();
			Module.SettingsNeedSaving = true;
			selectedElement = -1;
			historyOffset = 0;
			allSelected = false;
		}

		public override bool ProcessKey (Core.Utilities.ProtoKey key)
		{
			// The base tab gets the key first; keys taken by the command line reset the selection
			// to the input line and refresh the preview.
			if (base.ProcessKey (key)) {
				return true;
			}
			bool consumed = cmdLine.ProcessKey(key);
			if (consumed) {
				historyOffset = 0;
				selectedElement = -1;
				RefreshEquasion ();
			}
			return consumed;
		}

		public override void DrawView (Graphics g)
		{
			Rectangle r = Core.GuiManager.GetMainWindowRect ();

			int center = r.Width / 2;


			SizeF size;
			// The placeholder is positioned using the size of an empty string, while any real
			// result is centred on its own measured width.
			if (result == " = ?") {
				size = TextRenderer.MeasureText ("", Core.GuiManager.Theme.Fonts ["file"]);
			} else {
				size = TextRenderer.MeasureText (result, Core.GuiManager.Theme.Fonts ["file"]);
			}
			PointF p = new PointF (center - size.Width / 2, (r.Height / 2) - size.Height);
			// A background-coloured copy offset by one pixel is drawn first as a shadow; the
			// result itself is highlighted when the input line is selected or everything is
			// selected.
			g.DrawString (result, Core.GuiManager.Theme.Fonts ["file"], Core.GuiManager.Theme.Brushes ["background"],
				p.X + 1, p.Y + 1);
			if (selectedElement == -1 || allSelected) {
				g.DrawString (result, Core.GuiManager.Theme.Fonts ["file"], Core.GuiManager.Theme.Brushes ["highlighted"], p);
			} else {
				g.DrawString (result, Core.GuiManager.Theme.Fonts ["file"], Core.GuiManager.Theme.Brushes ["foreground"], p);
			}
			cmdLine.DrawCommandLine (g);
			int diff = 20;

			int start = historyOffset > 0 ? historyOffset : 0;
			// History lines stack upward 20 pixels apart above the result, starting at
			// historyOffset and showing at most maxVisibleItems of them.
			for (int i = start; i < History.Count && i - start < maxVisibleItems; i++) {
				size = TextRenderer.MeasureText (History [i], Core.GuiManager.Theme.Fonts ["file"]);
				p.Y -= diff;
				p.X = center - size.Width / 2;
				if (i == selectedElement || allSelected) {
					g.DrawString (History [i], Core.GuiManager.Theme.Fonts ["file"], Core.GuiManager.Theme.Brushes ["highlighted"],
						p);
				} else {
					g.DrawString (History [i], Core.GuiManager.Theme.Fonts ["file"], Core.GuiManager.Theme.Brushes ["foreground"],
						p);
				}
			}
		}

		public void RefreshEquasion ()
		{
			// Live preview: it updates result and the hint Message but never touches History.
			Message = "";
			if (cmdLine.Text.StartsWith ("md5 ")) {
				GenerateMD5 (cmdLine.Text.Remove (0, "md5 ".Length));

			} else if (cmdLine.Text.StartsWith ("c ") || cmdLine.Text.Contains (" in ")) {
				string text;
				if (cmdLine.Text.StartsWith ("c ")) {
					text = cmdLine.Text.Remove (0, "c ".Length);
				} else {
					text = cmdLine.Text;
				}

				Convert (text);
				// Splitting on " in" works while the target is still being typed; with a value and
				// unit present it lists the targets available for that unit, e.g. "5 kg in" lists
				// the targets for "kg".
				if (text.Contains (" in")) {
					string[] elements = text.Split (new string[] {
						" in"
					}, StringSplitOptions.RemoveEmptyEntries);
					string[] units = elements [0].Split (new char[] {
						' '
					}, StringSplitOptions.RemoveEmptyEntries);
					if (units.Length > 1) {
						Message = "Convert to: " + string.Join (", ", GetConversionsTo (units [1]));
					}
				} else {
					string[] units = text.Split (new char[] {
						' '
					}, StringSplitOptions.RemoveEmptyEntries);
					if (units.Length > 1) {
						// Before " in" is typed, it lists every conversion key that starts with
						// the partial unit, e.g. "5 k" lists keys beginning with "k".
						Message = "Supported conversions: " + string.Join (", ", GetConversionsFrom (units [1]));
					}
				}
				
			} else {
				string ev = "?";
				try {
					ev = EvaluatePostfix (ConvertFromInfix (cmdLine.Text));
				} catch {
				}
				result = cmdLine.Text + " = " + ev;
			}
		}

		private string[] GetConversionsFrom (string from)
		{
			// Prefix match on the converter's source-unit keys.
			return ValueConverter.Conversions.Keys.Where ((k) => k.StartsWith (from)).ToArray ();
		}

		private string[] GetConversionsTo (string from)
		{
			// Unknown units yield an empty list, so the hint shows no targets.
			if (ValueConverter.Conversions.ContainsKey (from)) {
				return ValueConverter.Conversions [from];
			} else {
				return new string[] { };
			}
		}

		private bool CheckCurrency (string query)
		{
			try {
				// Expects "<amount> <from> in <to>", e.g. "10 usd in eur"; a missing part makes an
				// index go out of range, and the outer catch then sets result to the query
				// followed by " = ?".
				string[] args = query.Split (new string[] { " in " }, StringSplitOptions.None);
				string[] from = args [0].Trim ().Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string[] to = args [1].Trim ().Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string amount = from [0];
				string fromCurr = from [1];
				string toCurr = to [0];
				// The lookup runs in a job handed to JobManager. The job updates result and
				// History itself and clears the input line, so this method returns false and
				// Evaluate adds nothing.
				Core.Job currencyJob = new Core.Job (Module.Name, "Checking currencies", "", delegate(Core.Job job) {
					result = "Asking Yahoo!, please wait...";
					try {
						string url = "http://download.finance.yahoo.com/d/quotes.csv?s=" + fromCurr + toCurr + "=" + "X&f=l1&e=.cs";
						string res = Core.Utilities.ProtoWebRequest.Get (url);
						// The reply is trimmed of line breaks before it is parsed as the rate.
						res = res.Trim (new char[] { '\n', '\r' });

						double rate = ParseToDouble (res);
						double parsedAmount = ParseToDouble (amount);
						// Argument 3 is the converted amount and 2 the target currency: amount 10
						// at rate 0.9 shows "10 usd = 9 eur".
						result = string.Format ("{0} {1} = {3} {2}", parsedAmount, fromCurr, toCurr, rate * parsedAmount);
						History.Insert (0, result);
						Module.SettingsNeedSaving = true;
						cmdLine.Text = "";
						result = " = ?";
					} catch (Exception e) {
						result = e.Message;
					}
				});
				Core.JobManager.StartNewJob (currencyJob);
			} catch {
				result = query + " = ?";
			}

			return false;
		}

		private double ParseToDouble (string amount)
		{
			// Both '.' and ',' become the culture's decimal separator, so "2.5" and "2,5" both
			// parse as 2.5; double.Parse throws on anything else, and callers catch it.
			amount = amount.Replace (".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			amount = amount.Replace (",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			return double.Parse (amount);
		}

		
	}
}
