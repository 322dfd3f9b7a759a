using System;

namespace Priveren.Web.Mail
{
	/// <summary>A text of a message cannot be written in the message's charset.</summary>
	public class CharsetException : Exception
	{
		public CharsetException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
