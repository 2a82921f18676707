/*
 * Queues API callbacks onto the UI thread through the deployment's dispatcher; BeginInvoke returns
 * without waiting for the callback to run.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System.Windows;
    using Nokia.Media.Video.MediaApi;

    public class DispatcherProvider : IDispatcherProvider
    {
        public void DispatchToUiThread(DispatchCallback callback, DispatchParameter data)
        {
            Deployment.Current.Dispatcher.BeginInvoke(callback, data);
        }
    }
}
