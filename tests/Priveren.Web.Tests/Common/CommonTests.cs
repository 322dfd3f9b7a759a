/*
 * Unit tests for the static helpers in Utility, CryptoUtil and ResourceText; each test calls a
 * helper directly with fixed input and checks its exact result, with no host started. Two tests
 * touch state shared by the whole process. The display-unit test pins the current thread's culture
 * and puts it back in a finally block. The log test points the PRIVEREN_DATA environment variable
 * at a new temporary folder and leaves it set, then reads the priveren.log that WriteToLog writes
 * there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Priveren.Web.Common;
using Priveren.Web.Resources;
using Xunit;

namespace Priveren.Web.Tests.Common
{
    public class CommonTests
    {
        [Fact]
        public void JavascriptEscapingKeepsTheLiteralClosed()
        {
            // Each single quote, double quote and backslash gains a backslash, and CR and LF
            // become the two-character escapes \r and \n, so the result can sit inside either kind
            // of JavaScript string literal without ending it.
            Assert.Equal("It\\'s \\\"C:\\\\x\\\"\\r\\nend",
                Utility.HandleJavascriptReservedChars("It's \"C:\\x\"\r\nend"));
        }

        [Fact]
        public void ModifiedBase64FolderNamesRoundTrip()
        {
            // The example of RFC 3501 5.1.3, plus an ampersand, which is written "&-".
            string name = "~peter/mail/\u53f0\u5317/\u65e5\u672c\u8a9e & more";
            // The expected value shows the rules: each run of non-ASCII characters becomes an
            // '&'…'-' segment of Base64 with ',' in place of '/', a literal '&' becomes "&-", and
            // ASCII such as '~', '/' and spaces passes through unchanged.
            string encoded = Utility.ModBase64Encode(name);
            Assert.Equal("~peter/mail/&U,BTFw-/&ZeVnLIqe- &- more", encoded);
            // IsAscii is checked on both sides to show that the encoding is what removes every
            // non-ASCII character.
            Assert.True(Utility.IsAscii(encoded));
            Assert.False(Utility.IsAscii(name));
            // Decoding must give back the exact original, so for this input the two helpers undo
            // each other.
            Assert.Equal(name, Utility.DecodeModBase64Text(encoded));
        }

        [Fact]
        public void DisplayUnitsChangeAt1024()
        {
            // The amount is formatted with the current culture, so it is pinned to invariant to
            // get '.' as the separator; the old culture is restored in finally so that a failing
            // assert does not leave the thread changed.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 1023 is the largest value still shown in bytes; from 1024 the unit moves up.
                // 1536 in kb is 1536 / 1024 = 1.5, shown with 2 decimals as 1.50.
                Assert.Equal("b", Utility.GetCorrectDisplayUnits(1023m));
                Assert.Equal("1023.0", Utility.GetCorrectDisplayAmt(1023m, 1));
                Assert.Equal("kb", Utility.GetCorrectDisplayUnits(1024m));
                Assert.Equal("1.50", Utility.GetCorrectDisplayAmt(1536m, 2));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Unit names do not depend on culture, so they are checked after it is restored; 5 *
            // 1024 * 1024 is exactly 5 mb.
            Assert.Equal("mb", Utility.GetCorrectDisplayUnits(5m * 1024 * 1024));
            // 3000 * 1024^5 is 3000 pb, well past 1024 pb, and it still reports pb, so for this
            // value no larger unit is used.
            Assert.Equal("pb", Utility.GetCorrectDisplayUnits(3000m * 1024 * 1024 * 1024 * 1024 * 1024));
        }

        [Fact]
        public void EncryptedValueRoundTrips()
        {
            // A Guid keeps the plain text unique for each run, and the non-ASCII character checks
            // that it survives the round trip.
            string secret = "p\u00e4ssword" + Guid.NewGuid();
            string encrypted = CryptoUtil.EncryptTripleDES(secret);
            Assert.DoesNotContain("word", encrypted);
            // Encrypting the same text twice must give different output, yet each output must
            // still decrypt back to the exact input.
            Assert.NotEqual(encrypted, CryptoUtil.EncryptTripleDES(secret));
            Assert.Equal(secret, CryptoUtil.DecryptTripleDES(encrypted));
        }

        [Fact]
        public void RemoveEmailNodeStripsOnlyTheLeadingPrefix()
        {
            // Only the prefix at the very start is removed; the second "email/" inside the path
            // stays. An id without the prefix comes back unchanged, and null gives null.
            Assert.Equal("INBOX/email/x", Utility.RemoveEmailNode("email/INBOX/email/x", "email/"));
            Assert.Equal("12", Utility.RemoveEmailNode("12", "contacts/"));
            Assert.Null(Utility.RemoveEmailNode(null, "contacts/"));
        }

        [Fact]
        public void EncodedWordsAreDecoded()
        {
            // Encoded words of the form =?charset?B-or-Q?text?= are each decoded with their own
            // charset. The whitespace between two adjacent encoded words is dropped, an underscore
            // in Q text becomes a space, and plain text after the last word (".pdf") is kept.
            Assert.Equal("R\u00e9sum\u00e9 caf\u00e9 au lait.pdf",
                Utility.DecodeText("=?UTF-8?B?UsOpc3Vtw6k=?= =?iso-8859-1?Q?_caf=E9_au_lait?=.pdf"));
            // An encoded word in a charset that cannot be resolved is returned as it stands, not
            // dropped and not thrown on.
            Assert.Equal("=?x-unknown?Q?a?=", Utility.DecodeText("=?x-unknown?Q?a?="));
        }

        [Fact]
        public void CaseInsensitiveReplaceReplacesEveryOccurrence()
        {
            // Matching ignores case, so "b" is found in "a;B;c".
            Assert.True(Utility.StringFindEx("a;B;c", "b"));
            // Every occurrence is replaced whatever its case, both "AND" and "and", in one call.
            Assert.Equal("x,y,z", Utility.StringReplaceEx("xANDyandz", "and", ","));
        }

        [Fact]
        public void LogLinesAreAppendedWithATimeStamp()
        {
            // A new unique folder means priveren.log starts out absent, so exactly the two lines
            // written below are in it.
            string data = Path.Combine(Path.GetTempPath(), "priveren-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("PRIVEREN_DATA", data);
            Utility.WriteToLog("Login Attempt: [demo]");
            Utility.WriteToLog("Logout: [demo]");
            // The lines are read before the folder is deleted. The second line shows that entries
            // are appended in call order, each as a "yyyy-MM-dd HH:mm:ss" stamp, a space, then the
            // message.
            string[] lines = File.ReadAllLines(Path.Combine(data, "priveren.log"));
            Directory.Delete(data, true);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Logout: \[demo\]$", lines[1]);
        }

        [Fact]
        public void SpecialFoldersAreLocalizedAndOthersKept()
        {
            // Special folder names match without regard to case ("DRAFTS"), "main" gives the inbox
            // text, and any other name comes back exactly as given.
            Assert.Equal("Inbox", ResourceText.GetSpecialFolderName("main"));
            Assert.Equal("Drafts", ResourceText.GetSpecialFolderName("DRAFTS"));
            Assert.Equal("Work", ResourceText.GetSpecialFolderName("Work"));
        }

        [Fact]
        public void KeyWithoutTextGivesTheKey()
        {
            // A key with no resource text gives back the key itself; GetStringUsingCharSet turns a
            // culture name into that language's display name, and en-US is first among the
            // supported languages.
            Assert.Equal("Log In", ResourceText.GetString("btnLogin"));
            Assert.Equal("NoSuchKey", ResourceText.GetString("NoSuchKey"));
            Assert.Equal("English", ResourceText.GetStringUsingCharSet("en-US", "en-US"));
            Assert.Equal("en-US", new ResourcePage().GetSupportedLanguages()[0]);
        }
    }
}
