/*
 * Callback for a single Entity result, with an error argument that defaults to null.
 */
using System;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.Video.MediaApi
{
    public delegate void ReceiveEntityData<T>(T response, Exception error = null) where T: Entity;
}
