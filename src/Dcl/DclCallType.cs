/*
 * Lists four call styles: sync or async, each with or without callback.
 */
using System;

namespace DRAVEVIO.Robotics.Dcl
{
    public enum DclCallType { Sync, SyncCallback, Async, AsyncCallback }
}
