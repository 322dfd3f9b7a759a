// Stand-in for NetSpell.SpellChecker.Dictionary.WordDictionary, the outside spell checker's word list.
// Written from its caller (SpellCheck.aspx.cs): Initialize() loads the Hunspell dictionary DictionaryFile
// (with the .aff file of the same name) from DictionaryFolder through the WeCantSpell.Hunspell package;
// UserWords holds the words the user added, which count as correct.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using WeCantSpell.Hunspell;

namespace NetSpell.SpellChecker.Dictionary
{
	public class WordDictionary
	{
		private readonly Hashtable userWords = new Hashtable();
		private WordList wordList;

		/// <summary>The folder that holds DictionaryFile.</summary>
		public string DictionaryFolder { get; set; }

		/// <summary>The .dic file name inside DictionaryFolder.</summary>
		public string DictionaryFile { get; } = "en_US.dic";

		/// <summary>Kept only: user words live in UserWords, never in a file on the server.</summary>
		public bool EnableUserFile { get; set; }

		/// <summary>The words the user added: word (key) and word (value).</summary>
		public Hashtable UserWords
		{
			get { return userWords; }
		}

		public void Initialize()
		{
			string dic = Path.Combine(DictionaryFolder, DictionaryFile);
			wordList = WordList.CreateFromFiles(dic, Path.ChangeExtension(dic, ".aff"));
		}

		public void Add(string word)
		{
			userWords[word] = word;
		}

		/// <summary>A user word, a word with a digit in it, or a word the dictionary knows.</summary>
		internal bool Contains(string word)
		{
			if (userWords.ContainsKey(word))
			{
				return true;
			}
			foreach (char c in word)
			{
				if (char.IsDigit(c))
				{
					return true;
				}
			}
			return wordList.Check(word);
		}

		internal List<string> Suggest(string word)
		{
			return new List<string>(wordList.Suggest(word));
		}
	}
}
