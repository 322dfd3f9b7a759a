using System;

namespace Priveren.Web.Resources
{
    /// <summary>
    /// Marks a page or control (or one of its fields) as localized from a resource base name. Nothing
    /// reads it at run time: the pages set their texts through ResourceText.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class LocalizeAttribute : Attribute
    {
        /// <summary>How the texts are applied.</summary>
        public enum LocalizeMode
        {
            None = 0,
            ExpressionMap,
            LocalizeAll,
            Page,
            AutoResource,
            Explicit,
            Localize
        }

        public LocalizeMode Mode { get; set; }

        public string ResourceBaseName { get; set; }
    }
}
