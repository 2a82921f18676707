/*
 * Like ReceiveEntityData but unconstrained, so non-Entity results such as ClientVersions fit.
 */
using System;

namespace Nokia.Media.Video.MediaApi
{
    public delegate void ReceiveObjectData<T>(T response, Exception error = null);
}
