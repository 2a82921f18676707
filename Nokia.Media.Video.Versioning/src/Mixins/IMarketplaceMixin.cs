namespace Nokia.Media.Video.Versioning.Mixins
{
    /// <summary>
    /// Mixin for marketplace integration. 
    /// </summary>
    public interface IMarketplaceMixin
    {
        /// <summary>
        /// Changes the <see cref="IMarketplaceLauncher"/> implementation used by the component.
        /// </summary>
        IMarketplaceLauncher MarketplaceLauncher { get; set; }
    }
}
