/*
 * Runs a server-side spell-check dialog whose state travels between requests in hidden form fields
 * and a cookie. Page_Init either switches to the modal frame or builds a Spelling checker over a
 * WordDictionary shared through the application cache. Page_Load restores the checker's state with
 * LoadValues and then acts on SpellMode, before any button handler runs. Each handler advances the
 * checker with SpellCheck, which raises MisspelledWord, DoubledWord or EndOfText; those handlers
 * call SaveValues and set SpellMode for the next round trip.
 */
namespace Priveren.Web.Client {
	using System;
	using System.IO;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.Caching;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using NetSpell.SpellChecker;
	using NetSpell.SpellChecker.Dictionary;
	using Priveren.Web.Resources;
    using Priveren.Web.Mail;

	public partial class SpellCheckCode : System.Web.UI.Page, IRequiresSessionState {

        /// <summary>
        /// Created fresh in Page_Init on every request and left null when the Modal parameter is
        /// present.
        /// </summary>
        private Spelling SpellChecker;
		/// <summary>
		/// Taken from the application cache, so one instance serves every user; only its UserWords
		/// are swapped per request by LoadValues.
		/// </summary>
		private WordDictionary WordDictionary; // spell checker's dictionary manager

		/// <summary>
		/// These hidden fields hold the checker's text, position and lists between round trips,
		/// with lists joined by '|'.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden WordIndex;
		protected System.Web.UI.HtmlControls.HtmlInputHidden CurrentText;
		protected System.Web.UI.HtmlControls.HtmlInputHidden IgnoreList;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ReplaceKeyList;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ReplaceValueList;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ElementIndex;
		protected System.Web.UI.HtmlControls.HtmlInputHidden SpellMode;
		protected System.Web.UI.HtmlControls.HtmlGenericControl SpellCheckFrame;
		protected System.Web.UI.WebControls.Panel ModalFrame;
		protected System.Web.UI.WebControls.Label lblNotInDictionary;
		protected System.Web.UI.WebControls.Button IgnoreButton;
		protected System.Web.UI.WebControls.Label CurrentWord;
		protected System.Web.UI.WebControls.Button IgnoreAllButton;
		protected System.Web.UI.WebControls.Label lblChangeTo;
		protected System.Web.UI.WebControls.TextBox ReplacementWord;
		protected System.Web.UI.WebControls.Button AddButton;
		protected System.Web.UI.WebControls.Label lblSuggestions;
		protected System.Web.UI.WebControls.ListBox Suggestions;
		protected System.Web.UI.WebControls.Button ReplaceButton;
		protected System.Web.UI.WebControls.Button ReplaceAllButton;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label StatusText;
		protected System.Web.UI.WebControls.Panel SuggestionForm;
		protected System.Web.UI.HtmlControls.HtmlForm SpellingForm;

        protected new System.Web.Profile.DefaultProfile Profile
        {
            get {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }
        protected new ASP.global_asax ApplicationInstance
        {
            get {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }

        /// <summary>
        /// The shared dictionary holds one user's words from LoadValues to SaveValues, so the
        /// requests of this page run one at a time.
        /// </summary>
        private static readonly object DictionaryLock = new object();

        /// <summary>
        /// The lock is static, so it covers every instance of this page: a slow request blocks all
        /// others until its whole page lifecycle finishes.
        /// </summary>
        public override void ProcessRequest(HttpContext context)
        {
            lock (DictionaryLock)
            {
                base.ProcessRequest(context);
            }
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // In modal mode Page_Init returns before creating SpellChecker, so continuing here
            // would use a null checker.
            if (ModalFrame.Visible) { // Exit when not a SpellCheck Dialog
                return;
            }

            // language settings
            this.lblNotInDictionary.Text = ResourceText.GetString("lblNotInDictionary");
            this.IgnoreButton.Text = ResourceText.GetString("IgnoreButton");
            this.IgnoreAllButton.Text = ResourceText.GetString("IgnoreAllButton");
            this.lblChangeTo.Text = ResourceText.GetString("lblChangeTo");
            this.AddButton.Text = ResourceText.GetString("AddButton");
            this.lblSuggestions.Text = ResourceText.GetString("lblSuggestions");
            this.ReplaceButton.Text = ResourceText.GetString("ReplaceButton");
            this.ReplaceAllButton.Text = ResourceText.GetString("ReplaceAllButton");
            this.btnCancel.Text = ResourceText.GetString("btnCancel");
            this.StatusText.Text = ResourceText.GetString("SpellingStatusText");

            // Client-Side events
            Suggestions.Attributes.Add("onChange", "javascript: changeWord(this);");
            btnCancel.Attributes.Add("onclick", "closeWindow();");

            // Input from spellcheck.js
            LoadValues();
            // For "start" the buttons are enabled first, and if SpellCheck reaches the end,
            // SpellChecker_EndOfText disables them again. "load", "end" and any unknown value fall
            // through to DisableButtons. For "suggest", the clicked button's handler runs later in
            // the lifecycle.
            switch (SpellMode.Value)
            {
                case "load":
                    // No Action
                    break;

                case "end":
                    // End of Text
                    break;

                case "start":
                    // Start a Spell Check
                    EnableButtons();
                    SpellChecker.SpellCheck();
                    return;

                case "suggest":
                    // Suggest Replacements
                    EnableButtons();
                    return;
            }

            // End of Text (don't allow spell check)
            DisableButtons();
        }

        protected void Page_Init(object sender, EventArgs e)
		{
			// Any value of Modal, even an empty one, selects the modal frame.
			if (Request.Params["Modal"] != null)
			{
				ModalFrame.Visible = true;
				SuggestionForm.Visible = false;
				return; // Exit when not a SpellCheck Dialog
			}

			// get the shared dictionary
			WordDictionary = (WordDictionary)Context.Cache["WordDictionary"];

			// verify it exists and if not create it
			if (WordDictionary == null)
			{
				// create a dictionary instance
				WordDictionary = new WordDictionary();
				// The dictionary is built only when the cache has none; the dependency on the
				// dictionary file evicts it when that file changes, and the next request rebuilds
				// it.
				WordDictionary.EnableUserFile = false; // disable server user file
				string dictionaryFolder = AppSettings.GetSetting("DictionaryFolder");
				// The configured folder is resolved relative to the application root and then
				// mapped to a physical path.
				dictionaryFolder = MapPath(Path.Combine(Request.ApplicationPath, dictionaryFolder));
				WordDictionary.DictionaryFolder = dictionaryFolder;
				WordDictionary.Initialize();

				// add the dictionary to the cache
				Context.Cache.Insert("WordDictionary", WordDictionary, new CacheDependency(Path.Combine(dictionaryFolder, WordDictionary.DictionaryFile)));
			}

			// Create a SpellChecker instance
			SpellChecker = new Spelling();
			// No built-in dialog is shown; the page presents each stop through the three event
			// handlers below.
			SpellChecker.ShowDialog = false;
			SpellChecker.Dictionary = WordDictionary;
			SpellChecker.MisspelledWord += new NetSpell.SpellChecker.Spelling.MisspelledWordEventHandler(SpellChecker_MisspelledWord);
			SpellChecker.EndOfText += new NetSpell.SpellChecker.Spelling.EndOfTextEventHandler(SpellChecker_EndOfText);
			SpellChecker.DoubledWord += new NetSpell.SpellChecker.Spelling.DoubledWordEventHandler(SpellChecker_DoubledWord);
		}

		/// <summary>
		/// A doubled word gets no suggestions, so the list is only cleared. The status is 1-based:
		/// WordIndex 4 with 10 words shows "Word: 5 of 10".
		/// </summary>
		private void SpellChecker_DoubledWord(object sender, SpellingEventArgs e)
		{
			// Save Values
			SaveValues();

			// current word
			CurrentWord.Text = SpellChecker.CurrentWord;

			// suggestions list
			Suggestions.Items.Clear();

			// replacement text box
			ReplacementWord.Text = String.Empty;

			// change spell mode
			SpellMode.Value = "suggest";

			// status text
			StatusText.Text = String.Format("Word: {0} of {1}", SpellChecker.WordIndex
				+ 1, SpellChecker.WordCount);
		}

		/// <summary>
		/// SaveValues runs first so the final text and lists reach the client; the next load with
		/// mode "end" again falls through to DisableButtons.
		/// </summary>
		private void SpellChecker_EndOfText(object sender, EventArgs e)
		{
			// Save Values
			SaveValues();

			// change spell mode
			SpellMode.Value = "end";
			DisableButtons();

			// status text
			StatusText.Text = String.Format("Word: {0} of {1}", SpellChecker.WordIndex
				+ 1, SpellChecker.WordCount);
		}



		/// <summary>
		/// Suggest must run before binding, since it fills SpellChecker.Suggestions for the current
		/// word.
		/// </summary>
		private void SpellChecker_MisspelledWord(object sender, SpellingEventArgs e)
		{
            // Save Values
            SaveValues();

			// current word
			CurrentWord.Text = SpellChecker.CurrentWord;

			// suggestions list
			SpellChecker.Suggest();
			Suggestions.DataSource = SpellChecker.Suggestions;
			Suggestions.DataBind();

			// replacement text box
			ReplacementWord.Text = String.Empty;

			// change spell mode
			SpellMode.Value = "suggest";

			// status text
			StatusText.Text = String.Format("Word: {0} of {1}", SpellChecker.WordIndex
				+ 1, SpellChecker.WordCount);
		}

		private void EnableButtons()
		{
			IgnoreButton.Enabled = true;
			IgnoreAllButton.Enabled = true;
			AddButton.Enabled = true;
			ReplaceButton.Enabled = true;
			ReplaceAllButton.Enabled = true;
			ReplacementWord.Enabled = true;
			Suggestions.Enabled = true;
		}

		private void DisableButtons()
		{
			IgnoreButton.Enabled = false;
			IgnoreAllButton.Enabled = false;
			AddButton.Enabled = false;
			ReplaceButton.Enabled = false;
			ReplaceAllButton.Enabled = false;
			ReplacementWord.Enabled = false;
			Suggestions.Enabled = false;
		}

		/// <summary>
		/// Writes everything LoadValues reads, using the same '|' separator. A value that itself
		/// contains '|' would come back as several entries.
		/// </summary>
		private void SaveValues()
		{
			// Current Text being Spell checked
			//	maintains any corrections made
			CurrentText.Value = SpellChecker.Text;

			// Current WordIndex
			WordIndex.Value = SpellChecker.WordIndex.ToString();

			// Save the ignore list
			string[] values = (string[])SpellChecker.IgnoreList.ToArray(typeof(string));
			// An empty ignore list gives an empty field, which LoadValues skips, keeping the
			// checker's default list.
			IgnoreList.Value = String.Join("|", values);

			// Save the replace list (two lists)
			ArrayList tmp = new ArrayList(SpellChecker.ReplaceList.Keys);
			// Keys and values are saved as two separate lists that LoadValues pairs by position,
			// so both must be taken from the same ReplaceList in matching order.
			values = (string[])tmp.ToArray(typeof(string));
			ReplaceKeyList.Value = String.Join("|", values);

			tmp = new ArrayList(SpellChecker.ReplaceList.Values);
			values = (string[])tmp.ToArray(typeof(string));
			ReplaceValueList.Value = String.Join("|", values);

            // Save UserWords (client side only)
			tmp = new ArrayList(SpellChecker.Dictionary.UserWords.Keys);
			values = (string[])tmp.ToArray(typeof(string));
			// User words live only in this cookie; the shared dictionary is never the store for
			// them between requests.
			Response.Cookies["UserWords"].Value = String.Join("|", values);

            // Client side cookie for UserWords
            Response.Cookies["UserWords"].Path = "/";
            // The one-month expiry starts again at each save, so the cookie lasts a month after
            // the user's last check.
            Response.Cookies["UserWords"].Expires = DateTime.Now.AddMonths(1);
		}

		/// <summary>
		/// Fields that are empty leave the new checker's defaults in place. Int32.Parse throws if
		/// WordIndex holds anything that is not a number.
		/// </summary>
		private void LoadValues()
		{
			Spelling tempSpell = SpellChecker;

			// Current Text being Spell checked
			if (CurrentText.Value.Length > 0)
			{
				tempSpell.Text = CurrentText.Value;
			}

			// Load WordIndex
			if (WordIndex.Value.Length > 0)
			{
				tempSpell.WordIndex = Int32.Parse(WordIndex.Value);
			}

			// Load the Ignore List
			if (IgnoreList.Value.Length > 0)
			{
				tempSpell.IgnoreList.Clear();
				tempSpell.IgnoreList.AddRange(IgnoreList.Value.Split('|'));
			}

			// Load the Replace List
			if (ReplaceKeyList.Value.Length > 0 && ReplaceValueList.Value.Length > 0)
			{
				string[] keys = ReplaceKeyList.Value.Split('|');
				string[] values = ReplaceValueList.Value.Split('|');

				tempSpell.ReplaceList.Clear();
				// Lists of different lengths restore nothing; the list has already been cleared.
				// For example, "teh|recieve" with "the|receive" gives two pairs, while an empty
				// key is skipped.
				if (keys.Length == values.Length)
				{
					// Add the Replace list
					for (int i = 0; i < keys.Length; i++)
					{
						if (keys[i].Length > 0)
						{
							tempSpell.ReplaceList.Add(keys[i], values[i]);
						}
					}
				}
			}

			// load UserWords
			tempSpell.Dictionary.UserWords.Clear();
			// UserWords are cleared on every request even with no cookie, because the dictionary
			// is shared and would otherwise keep the previous user's words.
			if (Request.Cookies["UserWords"] != null)
			{
				string[] values = Request.Cookies["UserWords"].Value.Split('|');
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i].Length > 0)
					{
						tempSpell.Dictionary.UserWords.Add(values[i], values[i]);
					}
				}
			}

		}


		/// <summary>
		/// Each click handler changes the checker and then calls SpellCheck, whose next event saves
		/// state and sets SpellMode; the handlers do not save anything themselves.
		/// </summary>
		public void IgnoreButton_Click(object sender, System.EventArgs e)
		{
			SpellChecker.IgnoreWord();
			SpellChecker.SpellCheck();
		}


		public void IgnoreAllButton_Click(object sender, System.EventArgs e)
		{
			SpellChecker.IgnoreAllWord();
			SpellChecker.SpellCheck();
		}


		/// <summary>
		/// The word is added to the shared dictionary object. SpellCheck then raises an event whose
		/// SaveValues writes the dictionary's UserWords to the cookie.
		/// </summary>
		public void AddButton_Click(object sender, System.EventArgs e)
		{
			SpellChecker.Dictionary.Add(SpellChecker.CurrentWord);
			SpellChecker.SpellCheck();
		}


		public void ReplaceButton_Click(object sender, System.EventArgs e)
		{
			SpellChecker.ReplaceWord(ReplacementWord.Text);
			// Stores the corrected text at once, before SpellCheck continues and an event handler
			// saves it again.
			CurrentText.Value = SpellChecker.Text;
			SpellChecker.SpellCheck();
		}


		public void ReplaceAllButton_Click(object sender, System.EventArgs e)
		{
			SpellChecker.ReplaceAllWord(ReplacementWord.Text);
			CurrentText.Value = SpellChecker.Text;
			SpellChecker.SpellCheck();
		}

		#region Web Form Designer generated code

		/// <summary>
		/// InitializeComponent runs before base.OnInit, and it is base.OnInit that raises Init and
		/// so runs Page_Init.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
        }
		#endregion

	}

}
