/*
 * Gives a content control a template that follows its content: each time Content changes,
 * OnContentChanged calls SelectTemplate and assigns the result to ContentTemplate. The three
 * concrete selectors cast the content to one entity type and compare its Type string with the
 * shared constants. From that match they pick one of their own template properties. No state is
 * shared beyond those constants and the properties the consumer sets.
 */
namespace Nokia.Media.VideoClient.Theme.DataTemplates
{
    using System.Windows;
    using Nokia.Media.Video.MediaApi.Objects;

    public abstract class DataTemplateSelector : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// The production type name used in data services
        /// </summary>
        public const string ProductionTypeName = "videoproduction";
        /// <summary>
        /// The channel type name used in data services
        /// </summary>
        public const string ChannelTypeName = "videochannel";
        /// <summary>
        /// The series type name used in data services
        /// </summary>
        public const string SeriesTypeName = "videoseries";
        /// <summary>
        /// The provider type name used in data services
        /// </summary>
        public const string ProviderTypeName = "videocontentpartner";
        /// <summary>
        /// The featured production type name used in data services
        /// </summary>
        public const string FeaturedProductionTypeName = "product";

        /// <summary>
        /// Receives the new content and this control as container; none of the overrides below read
        /// container.
        /// </summary>
        public abstract DataTemplate SelectTemplate(object item, DependencyObject container);

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // If the chosen template property was never set, ContentTemplate becomes null.
            this.ContentTemplate = this.SelectTemplate(newContent, this);
        }
    }

    public class SeriesTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SeriesTemplate
        {
            get;
            set;
        }

        public DataTemplate NonSeriesTemplate
        {
            get;
            set;
        }

        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as cast yields null for null content or any other type, so such content always
            // falls through to NonSeriesTemplate, as does a SeriesEntity whose Type is not
            // "videoseries".
            var series = item as SeriesEntity;

            if (series != null && series.Type == DataTemplateSelector.SeriesTypeName)
                return this.SeriesTemplate;
            
            return this.NonSeriesTemplate;
        }

        #endregion
    }

    public class ProductionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SerialProductionTemplate
        {
            get;
            set;
        }

        public DataTemplate SelfTitledSerialProductionTemplate
        {
            get;
            set;
        }

        public DataTemplate SingularProductionTemplate
        {
            get;
            set;
        }

        public DataTemplate NonProductionTemplate
        {
            get;
            set;
        }

        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var production = item as ProductionEntity;

            // Both the plain production Type and the featured "product" Type count as productions
            // and go through the same three-way series check.
            if (production != null && (production.Type == DataTemplateSelector.ProductionTypeName || production.Type == DataTemplateSelector.FeaturedProductionTypeName))
            {
                // Only an empty EntityId marks a production with no series; a series given as null
                // and a null EntityId both read as empty.
                if (production.ProductionSeries.EntityId == string.Empty)
                {
                    return this.SingularProductionTemplate;
                }
                else if (production.Name.ToLowerInvariant() == production.ProductionSeries.Name.ToLowerInvariant())
                {
                    // Names are compared after ToLowerInvariant, so a production "Pilot" in a
                    // series "PILOT" is self-titled, while "Pilot" in series "Season One" gets
                    // SerialProductionTemplate.
                    return this.SelfTitledSerialProductionTemplate;
                }
                else
                    return this.SerialProductionTemplate;
            }
                        
            // Reached for content that is not a ProductionEntity or whose Type matches neither
            // production constant.
            return this.NonProductionTemplate;
        }

        #endregion
    }

    public class ProviderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ProviderTemplate
        {
            get;
            set;
        }

        public DataTemplate NonProviderTemplate
        {
            get;
            set;
        }

        #region DataTemplateSelector

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var provider = item as ProviderEntity;

            // Only a ProviderEntity whose Type equals "videocontentpartner" gets ProviderTemplate;
            // null content and every other object get NonProviderTemplate.
            if (provider != null && provider.Type == DataTemplateSelector.ProviderTypeName)
                return this.ProviderTemplate;
            
            return this.NonProviderTemplate;
        }

        #endregion
    }
}
