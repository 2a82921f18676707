/*
 * Pairs a result object with an exception so one value can carry either outcome of an operation.
 */
namespace Nokia.Media.Video.MediaApi
{
    using System;

    public struct DispatchParameter
    {
        public object Data;
        public Exception Error;

        public DispatchParameter(object data, Exception error)
        {
            Data = data;
            Error = error;
        }
    }
}
