/*
 * Callback receiving an EntityList page, with an error argument that defaults to null.
 */
using System;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.Video.MediaApi
{
    public delegate void ReceiveData<T>(EntityList<T> response, Exception error = null) where T : Entity;
}
