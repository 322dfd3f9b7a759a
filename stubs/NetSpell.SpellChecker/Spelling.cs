// Stand-in for NetSpell.SpellChecker.Spelling, the outside spell-checker engine. Written from its caller
// (SpellCheck.aspx.cs): it walks the words of Text from WordIndex and stops at the first word that
// needs the user, raising MisspelledWord or DoubledWord synchronously, or EndOfText when no word is left.
// Words on the ignore list are passed over; words on the replace list are replaced as they are met.
// HTML tags and entities in Text are not words. The word checks and suggestions come from Dictionary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NetSpell.SpellChecker.Dictionary;

namespace NetSpell.SpellChecker
{
	public class Spelling
	{
		public delegate void MisspelledWordEventHandler(object sender, SpellingEventArgs e);
		public delegate void DoubledWordEventHandler(object sender, SpellingEventArgs e);
		public delegate void EndOfTextEventHandler(object sender, EventArgs e);

		public event MisspelledWordEventHandler MisspelledWord;
		public event DoubledWordEventHandler DoubledWord;
		public event EndOfTextEventHandler EndOfText;

		// A tag or an entity is matched first so that nothing inside it counts as a word.
		private static readonly Regex Tokens = new Regex(@"<[^>]*>|&#?\w+;|(?<word>[\p{L}\d]+(?:'[\p{L}\d]+)*)");

		private string text = string.Empty;
		private List<Match> words = new List<Match>();
		private readonly ArrayList suggestions = new ArrayList();
		private readonly ArrayList ignoreList = new ArrayList();
		private readonly Hashtable replaceList = new Hashtable();

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				words = Split(text);
			}
		}

		/// <summary>The position of the current word among the words of Text, from 0.</summary>
		public int WordIndex { get; set; }

		public int WordCount
		{
			get { return words.Count; }
		}

		public string CurrentWord
		{
			get { return WordIndex < words.Count ? words[WordIndex].Value : string.Empty; }
		}

		public ArrayList Suggestions
		{
			get { return suggestions; }
		}

		public ArrayList IgnoreList
		{
			get { return ignoreList; }
		}

		/// <summary>Word to replace (key) and its replacement (value).</summary>
		public Hashtable ReplaceList
		{
			get { return replaceList; }
		}

		public WordDictionary Dictionary { get; set; }

		/// <summary>Kept only: this engine has no dialog of its own.</summary>
		public bool ShowDialog { get; set; }

		/// <summary>
		/// Checks from WordIndex on. Stops at a doubled or misspelled word (WordIndex then points at it);
		/// at the end of the text WordIndex is left on the last word and EndOfText is raised.
		/// </summary>
		public void SpellCheck()
		{
			while (WordIndex < words.Count)
			{
				string word = CurrentWord;
				if (ignoreList.Contains(word))
				{
					WordIndex++;
				}
				else if (replaceList.ContainsKey(word))
				{
					ReplaceWord((string)replaceList[word]);
				}
				else if (IsDoubled())
				{
					if (DoubledWord != null)
					{
						DoubledWord(this, new SpellingEventArgs());
					}
					return;
				}
				else if (!Dictionary.Contains(word))
				{
					if (MisspelledWord != null)
					{
						MisspelledWord(this, new SpellingEventArgs());
					}
					return;
				}
				else
				{
					WordIndex++;
				}
			}
			WordIndex = Math.Max(0, words.Count - 1);
			if (EndOfText != null)
			{
				EndOfText(this, EventArgs.Empty);
			}
		}

		/// <summary>Fills Suggestions with the dictionary's suggestions for CurrentWord.</summary>
		public void Suggest()
		{
			suggestions.Clear();
			suggestions.AddRange(Dictionary.Suggest(CurrentWord));
		}

		/// <summary>Passes over the current word once.</summary>
		public void IgnoreWord()
		{
			WordIndex++;
		}

		/// <summary>Passes over the current word here and wherever it comes again.</summary>
		public void IgnoreAllWord()
		{
			if (!ignoreList.Contains(CurrentWord))
			{
				ignoreList.Add(CurrentWord);
			}
			WordIndex++;
		}

		/// <summary>Puts replacement in place of the current word in Text and moves past it.</summary>
		public void ReplaceWord(string replacement)
		{
			if (WordIndex >= words.Count)
			{
				return;
			}
			Match current = words[WordIndex];
			Text = text.Substring(0, current.Index) + replacement + text.Substring(current.Index + current.Length);
			WordIndex += Split(replacement).Count;
		}

		/// <summary>Replaces the current word and, through the replace list, every later one like it.</summary>
		public void ReplaceAllWord(string replacement)
		{
			replaceList[CurrentWord] = replacement;
			ReplaceWord(replacement);
		}

		/// <summary>The current word repeats the word before it, with only white space between.</summary>
		private bool IsDoubled()
		{
			if (WordIndex == 0)
			{
				return false;
			}
			Match before = words[WordIndex - 1];
			Match current = words[WordIndex];
			int end = before.Index + before.Length;
			return string.Equals(before.Value, current.Value, StringComparison.OrdinalIgnoreCase)
				&& text.Substring(end, current.Index - end).Trim().Length == 0;
		}

		private static List<Match> Split(string value)
		{
			List<Match> found = new List<Match>();
			foreach (Match m in Tokens.Matches(value))
			{
				if (m.Groups["word"].Success)
				{
					found.Add(m);
				}
			}
			return found;
		}
	}

	/// <summary>The arguments of MisspelledWord and DoubledWord; the caller reads the word from the Spelling.</summary>
	public class SpellingEventArgs : EventArgs
	{
	}
}
