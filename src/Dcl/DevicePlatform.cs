/*
 * Lists device platforms, with SXTPU as the zero default value.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    public enum DevicePlatform { SXTPU, SXTPU2, SXTPU3, vNEXT }
}
