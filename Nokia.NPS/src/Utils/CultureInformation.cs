using System;
using System.Windows;
using System.Windows.Markup;
using Nokia.NPS.L10n.Resx;

namespace Nokia.NPS.Utils {
    /// <summary>
    /// The language and flow direction of the survey pages, as their resources give them.
    /// </summary>
    public static class CultureInformation {
        public static XmlLanguage Language {
            get { return XmlLanguage.GetLanguage(AppResources.ResourceLanguage); }
        }

        public static FlowDirection FlowDirection {
            get { return (FlowDirection)Enum.Parse(typeof(FlowDirection), AppResources.ResourceFlowDirection); }
        }
    }
}
