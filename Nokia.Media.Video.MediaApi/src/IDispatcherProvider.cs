/*
 * Lets callers hand over a DispatchCallback and its argument to run on the UI thread.
 */
namespace Nokia.Media.Video.MediaApi
{
    public interface IDispatcherProvider
    {
        void DispatchToUiThread(DispatchCallback callback, DispatchParameter data);
    }
}
