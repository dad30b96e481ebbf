/*
 * Declares a callback taking a sender and an untyped argument object.
 */
using System;


namespace DRAVEVIO.Robotics.Dcl
{
    public delegate void CallbackHandler(object sender, Object Args);
}
