// Stand-in for Silverlight's System.Windows.Markup.XmlLanguage: a language tag (FrameworkElement.Language).
namespace System.Windows.Markup
{
    public sealed class XmlLanguage
    {
        private XmlLanguage(string ietfLanguageTag)
        {
            IetfLanguageTag = ietfLanguageTag;
        }

        /// <summary>
        /// IetfLanguageTag is internal here; Silverlight exposes it publicly.
        /// </summary>
        internal string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            if (ietfLanguageTag == null) throw new ArgumentNullException("ietfLanguageTag");
            return new XmlLanguage(ietfLanguageTag);
        }
    }
}
