/*
 * Tracks registered objects through weak references, so tracking never keeps them alive, and
 * records a tick count and, at tracking level 2, a stack trace for each. Add appends an entry
 * under a shared lock and, every 101 calls, drops entries whose objects have been collected.
 * LogCurrentObjects runs the same pruning pass on demand. Both methods share the one static list
 * and lock.
 */
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Diagnostics
{
    internal abstract class ObjectTracker
    {
        //ObjectTrackingLevel values:
        //0 : Disabled logging
        //1 : Shallow logging, without stack dump (default)
        //2 : Detailed logging, with stack dump
        internal static int _objectTrackingLevel = 1;

        /// <summary>
        /// GetObject returns null once the garbage collector has reclaimed the tracked object.
        /// </summary>
        private class ObjectTrackerObject
        {
            private WeakReference _obj;
            private int _tick;
            private string _details = string.Empty;

            public ObjectTrackerObject(object obj, string details)
            {
                _obj = new WeakReference(obj);
                // Environment.TickCount is milliseconds since system start, held as an int, so it
                // can wrap to negative.
                _tick = Environment.TickCount;
                _details = details;
            }

            public object GetObject()
            {
                return _obj.Target;
            }

            public int Tick
            {
                get
                {
                    return _tick;
                }
            }

            public string Details
            {
                get
                {
                    return _details;
                }
            }
        }

        /// <summary>
        /// Holds ObjectTrackerObject entries and is read and changed only while _lockObj is held.
        /// </summary>
        private static ArrayList _objects;
        private static object _lockObj = null;
        /// <summary>
        /// Counts Add calls since the last prune.
        /// </summary>
        private static int _cleanupcounter = 0;

        static ObjectTracker()
        {
            _lockObj = new object();
            _objects = new ArrayList();
        }

        public static void Add(object obj)
        {
            if (_objectTrackingLevel > 0)
            {
                lock (_lockObj)
                {
                    string stackTrace = String.Empty;

                    // At level 2, throwing and catching captures the stack of this Add call. At
                    // level 1 the details stay empty.
                    if (_objectTrackingLevel == 2)
                    {
                        try
                        {
                            throw new Exception();
                        }
                        catch (Exception e)
                        {
                            stackTrace = e.StackTrace;
                        }
                    }

                    _objects.Add(new ObjectTrackerObject(obj, stackTrace));

                    _cleanupcounter++;

                    // The counter resets to 0, so pruning runs on the 101st Add and on every 101st
                    // after that.
                    if (_cleanupcounter > 100)
                    {
                        int count = _objects.Count;
                        int index = 0;
                        _cleanupcounter = 0;

                        // RemoveAt shifts later entries down, so index stays put and count
                        // shrinks. With three entries and the middle one collected, index 1 is
                        // checked twice.
                        while (index < count)
                        {
                            object o = ((ObjectTrackerObject)_objects[index]).GetObject();

                            if (o == null)
                            {
                                _objects.RemoveAt(index);
                                count--;
                            }
                            else
                            {
                                index++;
                            }
                        }
                    }
                }
            }
        }

        public static void LogCurrentObjects()
        {
            // Runs regardless of _objectTrackingLevel.
            lock (_lockObj)
            {
                int count = _objects.Count;
                int index = 0;

                while (index < count)
                {
                    object o = ((ObjectTrackerObject)_objects[index]).GetObject();

                    if (o == null)
                    {
                        _objects.RemoveAt(index);
                        count--;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }
    }
}
