using System;

namespace Priveren.Web.Common
{
    /// <summary>An error the pages raise with a message meant for the error page.</summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }

        /// <summary>The text the error page shows.</summary>
        public string DisplayMessage
        {
            get { return Message; }
        }
    }
}
