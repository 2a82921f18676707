/*
 * Signature of the work IDispatcherProvider.DispatchToUiThread runs, receiving its
 * DispatchParameter.
 */
namespace Nokia.Media.Video.MediaApi
{
    public delegate void DispatchCallback(DispatchParameter data);
}
