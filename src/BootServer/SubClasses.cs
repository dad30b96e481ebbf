using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.BootServer;

namespace DRAVEVIO.Robotics.BootServer
{
    /// <summary>
    /// Class helper specialized Queue
    ///
    /// A Queue data type which use a list of queues (2) from which head queue to use is defined by
    /// the field Write. The XQueue Enqueue add jobs to the Write queue until the capacity of the queue is
    /// exceeded, then the next queue is used. The Dequeue always uses the head queue (defined by the
    /// the Read field.
    ///
    /// Purpose of the design is to enable the JobMonitor to search full queues for key indicators to determine
    /// if any jobs could be discarded when hitting threshold, without having to synchronize with the Monitor lock.
    ///
    /// </summary>
    #region XQueue
    internal class XQueue : Queue
    {
        private AutoResetEvent _evt;
        private int _capacity = -1;
        EventQueue[] _q;   // we use two queues
        EventQueue _writeQ;
        EventQueue _readQ;
        public int IgnoreCount;
        public string Name = "XQueue";   // for debug purpose

        /// <summary>
        /// Each XQueue holds two EventQueues of "count" slots linked in a ring, so it can hold
        /// twice the requested size. For example, a size of 20 gives two queues of 20 and a
        /// Capacity of 40.
        /// </summary>
        public XQueue(int count, AutoResetEvent evt, string name) : base(count)
        {
            _evt = evt;
            Name = name;

            _q = new EventQueue[2];
            // Total capacity counts every ring member, not one queue.
            _capacity = count * _q.Length;
            for (int i = 0; i < _q.Length; i++)
            {
                _q[i] = new EventQueue(count);
            }

            // link them, a closed circle
            for (int i = 0; i < _q.Length; i++)
            {
                int n = i + 1;
                if (n == _q.Length)
                {
                    n = 0;
                }
                _q[i].Next = _q[n];
            }

            // Both cursors start on the same empty queue; Read and Write only differ once the
            // first queue has filled.
            _readQ = _writeQ = _q[0];
        }

        public int Capacity
        {
            get { return _capacity; }
        }

        public EventQueue Write
        {
            get
            {
                return _writeQ;
            }
            set
            {
                _writeQ = value;
            }
        }

        public EventQueue Read
        {
            get
            {
                return _readQ;
            }
            set
            {
                _readQ = value;
            }
        }

        //
        // Enqueue
        //
        public void Enqueue(ThreadPool.Job job)
        {
            if (Write.Count >= Write.Capacity)
            {
                Write = Write.Next;

                // if full - over write
                if (Write == Read)
                {
                    if (Read.Count > 0)
                    {
                        NetTrace.Write(string.Format("[Dcl.EventServer] EventQueue '{0}' flushed #: {1} of {2} [{3}]\n",
                                Name,
                                Read.Count,
                                Read.Capacity,
                                Environment.TickCount));
                    }
                    Read = Read.Next;
                }
                // The new Write queue is always emptied before use. On wrap-around this is where
                // the old jobs are dropped.
                Write.Clear();
            }

            Write.Enqueue(job);

            // The event is set for every job, so a waiting worker wakes even if it has not yet
            // drained earlier jobs. AutoResetEvent releases only one waiter per Set.
            _evt.Set();
        }


        //
        // Dequeue
        //
        public override object Dequeue()
        {
            // if read is empty - switch;
            if (Read.Count == 0 && Read.Next.Count > 0)
            {
                Read = Read.Next;
            }
            return Read.Dequeue();
        }


        /// <summary>
        /// Enumerates the jobs waiting in the ring, from the Read queue on to the Write queue; the
        /// base Queue's own storage is never used.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            ArrayList jobs = new ArrayList();
            for (EventQueue q = Read; ; q = q.Next)
            {
                jobs.AddRange(q);
                if (q == Write)
                    break;
            }
            return jobs.GetEnumerator();
        }

        /// <summary>
        /// Reports only the queue currently being written to, not the total across the ring.
        /// </summary>
        public int Count
        {
            get
            {
                return Write.Count;
            }
        }
    }
    #endregion

    //
    // EventQueue
    //
    #region EventQueue
    internal class EventQueue : Queue<ThreadPool.Job>
    {
        int _capacity;
        public int IgnoreCount;
        public EventQueue Next;

        public EventQueue(int count)
            : base(count)
        {
            _capacity = count;
            IgnoreCount = 0;
        }

        public int Capacity
        {
            get { return _capacity; }
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        private object FindLast(ThreadPool.Job j)
        {
            return null;
        }
    }
    #endregion


    /// <summary>
    /// Purpose of this class is create one global queue to use with thread pool.
    /// The queue indexing gives priorities.
    /// </summary>
    #region PriorityPool
    internal class JobQueue : FPBase
    {
        XQueue[] _queues;
        bool _enabled;

        //
        // Ctor
        //
        public JobQueue(List<ThreadPool.JobQueueSettings> queueSettings)
        {
            try
            {
                // Set before validation, so a queue built from bad settings can still report
                // itself as enabled.
                _enabled = true;

                // lint - Dictionary not applied (c# 1.1 style)
                if (queueSettings.Count <= 0)
                    throw new ArgumentOutOfRangeException("A valid array with sizes larger than zero must be provided");
                _queues = new XQueue[queueSettings.Count];

                for (int i = 0; i < queueSettings.Count; i++)
                {
                    ThreadPool.JobQueueSettings settings = queueSettings[i];
                    // lint- QueueSize was not checked prior to use here (return value of case statement or return false in function)
                    if (settings.QueueSize > 0)
                    {
                        _queues[i] = new XQueue(settings.QueueSize, settings.Event, settings.Name);
                        NetTrace.Write("[Dcl.EventServer] Queue: {0} Name: '{1}' Capacity: {2}\n",
                                        i, settings.Name, settings.QueueSize);
                    }
                    else
                        throw new ArgumentOutOfRangeException("A valid array with sizes larger than zero must be provided");
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "JobQueue", e);
            }
        }

        //
        // Public accessor functions
        //

        public object SyncRoot
        {
            // lint - _queues was not checked prior to use
            get { return _queues.SyncRoot; }
        }

        //
        // Enqueue - puts the job on the queue given by its priority
        //
        public bool Enqueue(ThreadPool.Job job)
        {
            bool res = true;
            try
            {
                if (!_enabled)
                    return false;

                // get the queue first
                int jobPriority = (int)job.Priority;  // Cast to int to index array - enums are not ints
                bool bOverFlow = false;
                XQueue q = null;
                // lint - _queues was not checked prior to use here.
                if (jobPriority < _queues.Length)
                {
                    q = _queues[jobPriority];
                    // Every queue shares the lock on the array, so an enqueue on one priority
                    // serialises with dequeues on all the others.
                    lock (_queues.SyncRoot)
                    {
                        if (q.Count < q.Capacity)
                        {
                            q.Enqueue(job);
                        }
                        else
                        {
                            bOverFlow = true;
                            res = false;
                        }
                    }
                }
                else
                {
                    ExceptionHelp.GenerateException(this, "Enqueue", "Invalid job priority");
                }

                // The overflow trace reads job.Data as a Notification. Job only stores data of
                // that type, so the cast holds for jobs built through Job's constructor.
                if (bOverFlow)
                {
                    EventServer.Notification notification = (EventServer.Notification)job.Data;
                    NetTrace.Write(string.Format("[Dcl.EventServer] JobQueue.Enqueue - queue {0} is full - Id: {1} {2} [{3}]\n",
                                        jobPriority,
                                        notification.Sub.Userdef,
                                        notification.ToString(),
                                        job.TickCount));
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Enqueue", e);
            }
            return res;
        }

        //
        // Dequeue -
        //
        public ThreadPool.Job Dequeue(EventPriority[] prioQueues)
        {
            if (!_enabled)
                return null;

            ThreadPool.Job res = null;
            try
            {
                // loop all queues
                for (int i = 0; i < _queues.Length; i++)
                {
                    bool bTake = false;

                    // prio queue check
                    for (int k = 0; k < prioQueues.Length; k++)
                    {
                        // Cast to int to index array - enums are not ints
                        // lint - _queues was not checked prior to use here.
                        if ((int)prioQueues[k] == i)
                        {
                            bTake = true;
                            break;
                        }
                    }

					XQueue q;
                    if (bTake)
                    {
                        lock (_queues.SyncRoot)
                        {
                            q = _queues[i];
                            // lint - q was not checked prior to use.
                            if (q.Count > 0)
                            {
                                res = (ThreadPool.Job)q.Dequeue();
                                // The break ends the scan after one job, so each call returns at
                                // most one job.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dequeue", e);
            }
            return res;
        }

        //
        // Close - disable and clear all queues
        //
        public void Close()
        {
            try
            {
                _enabled = false;
                // lint - _queues was not checked prior to use here.
                lock (_queues.SyncRoot)
                {
                    for (int i = 0; i < _queues.Length; i++)
                    {
                        _queues[i].Clear();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Close", e);
            }
        }
    }
    #endregion

    /// <summary>
    /// Buffer Monitor purpose is to check the global buffer and look for problematic
    /// jobs in the buffer
    /// - Indicates "Ignore" on jobs
    /// Perform monitoring every time pressure challanges on JobQueue chanages the level of Alarm or
    /// perform monitoring again during low pressure.
    /// </summary>
    #region QueueMonitor
    internal class QueueMonitor :  FPBase
    {
        #region CollectItem
        private class CollectItem : FPBase
        {
            public uint Userdef;
            public ThreadPool.Job First;
            public ThreadPool.Job Next;

            public CollectItem(uint user, ThreadPool.Job first)
            {
                Userdef = user;
                First = first;
                Next = null;
            }

            public override bool Equals(object obj)
            {
                CollectItem item = (CollectItem)obj;
                return (item.Userdef == Userdef);
            }

            public override int GetHashCode()
            {
                // A Userdef above int.MaxValue casts to a negative hash; only equality matters
                // here.
                return (int)Userdef;
            }
        }
        #endregion

        private AutoResetEvent _evt;
        private bool _bExit;
        private object _lockObject;

        private XQueue _q;

        //
        // Ctor
        //
        public QueueMonitor(object lockObject)
        {
            _bExit = false;
            _lockObject = lockObject;
            _evt = new AutoResetEvent(false);
            Thread t = new Thread(new ThreadStart(this.Monitor));
            t.Name = "ThreadPoolMonitor";
            t.Start();
        }

        /// <summary>
        /// Only the last queue handed in is kept. Several Check calls made before the thread wakes
        /// collapse into a single pass, because the AutoResetEvent does not count signals.
        /// </summary>
        public void Check(XQueue queue)
        {
            lock (this)
            {
                _q = queue;
            }
            if (_evt != null)
                _evt.Set();
            else
                _bExit = true;
        }

        /// <summary>
        ///  Close down monitor interface
        /// </summary>
        public void Close()
        {
            // The exit flag is set before the event so the woken thread sees it and leaves its
            // loop.
            _bExit = true;
            _evt.Set();
        }

        //
        // Monitor - monitors the far queues to reduce number of jobs floating around
        //
        private void Monitor()
        {
            while (!_bExit)
            {
                _evt.WaitOne();
                if (!_bExit)
                {
                    NetTrace.Write("[Dcl.EventServer] QueueMonitor - checking .... [{0}]\n", Environment.TickCount);

                    // grab a copy
                    XQueue q;
                    lock (this)
                    {
                        q = _q;
                    }

                    // Tick differences still come out right when Environment.TickCount wraps past
                    // int.MaxValue, because the int subtraction also wraps.
                    int start = Environment.TickCount;
                    int end = Environment.TickCount;
                    if (q != null)
                    {
                        lock (_lockObject)
                        {
                            Collect(q);
                            end = Environment.TickCount;
                            NetTrace.Write(string.Format("\n\n[Dcl.EventServer] QueueMonitor - Events ignored: # {0} of {1} [{2} -> {3} = {4}]\n\n", q.IgnoreCount, q.Count, start, end, end - start));
                        }
                    }
                    end = Environment.TickCount;
                    NetTrace.Write("[Dcl.EventServer] QueueMonitor - processing done [{0}]\n", end);
                    Thread.Sleep(0);
                }
            }
            NetTrace.Write("[Dcl.EventServer] QueueMonitor thread terminated [{0}]\n", Environment.TickCount);
         }

        //
        // Collect - collect pointers into an arrays for those that EWS cares about
        //
        private int Collect(XQueue queue)
        {
            int jobs = 0;   // jobs we're interested in to analyze
            CollectItem coll = null;
            SortedList sl = new SortedList(5);
            if (queue.Count > 2)
            {
                foreach (object o in queue)
                {
                    // lint - "Null" is actually a valid case here
                    if (o != null)
                    {
                        ThreadPool.Job job = (ThreadPool.Job)o;
                        // Jobs that are already ignored are neither counted nor used as the latest
                        // job, so running the pass again does not ignore any job twice.
                        if (job.Ignore)
                            continue;

                        // The cast assumes every job carries a Notification, as Job's constructor
                        // requires.
                        EventServer.Notification note = (EventServer.Notification)job.Data;
                        jobs += 1;
                        if (!sl.ContainsKey(note.Sub.Userdef))
                        {
                            sl.Add(note.Sub.Userdef, new CollectItem(note.Sub.Userdef, job));
                        }
                        else
                        {
                            coll = (CollectItem)sl[note.Sub.Userdef];
                            if (coll != null)
                            {
                                if (coll.Next != null)
                                {
                                    coll.Next.Ignore = true;
                                    queue.IgnoreCount += 1;
                                    jobs += 1;
                                }
                                // The newly seen job becomes the latest job for this Userdef. The
                                // earlier latest job was marked Ignore just above.
                                coll.Next = job;
                            }
                        }
                    }
                }
            }

            return jobs;
        }

    }
    #endregion

    /// <summary>
    /// Policy design class
    ///
    /// Base class for subscription definition at the clients site.
    /// It has an additional 'string' pointer that the client can use to
    /// identify the subscription and will be returned back with the
    /// notification.
    /// By defualt it has got 'User' semantic support but this can be overriden if needed.
    /// </summary>
    #region Subscription
    public class Subscription : FPBase
    {
        private SubscriptionType _type;
        private EventServerHandler _handler;
        private uint _polltime;
        private uint _cookie;
        private uint _userdef;
        private uint _id;
        private bool _active;
        private bool _sendError;
        private EventPriority _priority;

        /// <summary>Ctor</summary>
        /// <param name="type"
        ///     type of subscription, Semi or Hard.</param
        /// <param name="id"
        ///     ID helppinter to be returned back whith a reference to other  information.</param>
        /// <param name="handler"
        ///     Delegate which gets any events when subscription reach data change, alarms etc.</param>
        /// <param name="polltime"
        ///     Time to check if any data changed (lowest value without need privilegies is 1000ms).</param>
        public Subscription(SubscriptionType type, uint id, EventServerHandler handler, uint polltime, bool sendError, EventPriority priority)
        {
            _type = type;
            _id = id;
            _polltime = polltime;
            _handler = handler;
            _active = false;
            _sendError = sendError;
            _priority = priority;
        }

        /// <summary>
        /// The shorter constructors fill in defaults: priority Normal, id 0, sendError false and
        /// type NetScan.
        /// </summary>
        public Subscription(SubscriptionType type, uint id, EventServerHandler handler, uint polltime, bool sendError)
            : this(type, id, handler, polltime, sendError, EventPriority.Normal)
        {
        }

        public Subscription(SubscriptionType type, uint id, EventServerHandler handler, uint polltime)
            : this(type, id, handler, polltime, false)
        {
        }

        public Subscription(SubscriptionType type, EventServerHandler handler, uint polltime, bool sendError)
            : this(type, 0, handler, polltime, sendError)
        {
        }

        public Subscription(SubscriptionType type, EventServerHandler handler, uint polltime)
            : this(type, 0, handler, polltime, false)
        {
        }

        public Subscription(EventServerHandler handler, uint polltime, bool sendError)
            : this(SubscriptionType.NetScan, 0, handler, polltime, sendError)
        {
        }

        public Subscription(EventServerHandler handler, uint polltime)
            : this(SubscriptionType.NetScan, 0, handler, polltime, false)
        {
        }

        //
        // handy properties to get information from EventServer.Notification
        //
        public uint Cookie
        {
            get { return _cookie; }
            set { _cookie = value; }
        }
        public bool SendError
        {
            get { return _sendError; }
        }

        public uint Userdef
        {
            get { return _userdef; }
            set { _userdef = value; }
        }

        public uint Polltime
        {
            get { return _polltime; }
        }

        public EventServerHandler Handler
        {
            get { return _handler; }
        }

        public virtual bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public SubscriptionType Type
        {
            get { return _type; }
        }

        public uint Id
        {
            get { return _id; }
        }

        public EventPriority Priority
        {
            get { return _priority; }
        }

        //
        // very simple string formatting on ToString()
        //
        public override string ToString()
        {
            return string.Format("Type: {3} Id: {4} User: {0} Cookie: {1} Time: {2} Priority: {5}",
                                Userdef, Cookie, Polltime, Type, Id, Priority);
        }
    }
    #endregion

    //
    // DataSubscription
    //
    #region DataSubscription
    /// <summary>
    /// Policy design class (derived of Subscription)
    ///
    /// Special data subscription purpose is to control exactly what kind of monitoring should be done.
    /// Using URL, property and argument to filter out key actions.
    /// Using filter to limit data messages
    /// Never use "Active" out-side EWS environment - since it will get triggered only by notifications.
    /// </summary>

    /// WARNING THIS CLASS IS ONLY ADDED TO KEEP THE OLD API INTERFACE.
    /// NEW CLIENTS SHALLD USE NEW API.
    public class DataSubscription : Subscription
    {
        private string _url;
        private string _property;
        private string _argument;
        private bool _data;
        private EventFilter _filter;

        /// <summary>Ctor</summary>
        /// <param name="type
        ///     type of subscription, Semi or Hard">type of subscription, Semi or Hard.</param
        /// <param name="id
        ///     ID helppinter to be returned back whith a reference to other  information">ID helppinter to be returned back whith a reference to other  information.</param>
        /// <param name="url">
        ///     mastership scope as URL, wild card (*) may be included - only valid for nameserver notifications. "*" is required on third position string = "[r,l]://*/"
        ///     If leaf is filled then it get has to match the key param as key.left = right where left is property.
        ///     Is empty string is given then all objects will match filter.
        ///     Format: "r://urlname/motionsystem/?mechanicalunit='ROB_1'" - for detect
        ///     Format: "l://urlname/motionsytem/?mechanicalunit='ROB_1'"
        /// </param>
        /// <param name="property"
        ///     Should be constructed in a way to match:
        ///
        ///     Full Url + Property: "l://urlname/motionsystem:Mode" (all properties from motionsystem)
        ///     Full Url + Property: "r://urlname/controller:Connected" (all properties from controller)
        ///
        /// This thing should be used if representation for property are chosen to be handled by the
        /// framework since make it much simplier to get responsibility for cirtain events.
        ///
        /// </param>
        /// <param name="data">
        ///     if true then data will be filled else will not be valid.
        /// </param>
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime)
            : this(url, property, argument, data, handler, polltime, EventFilter.None, false)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, EventPriority priority)
            : this(url, property, argument, data, handler, polltime, EventFilter.None, false, priority)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, EventFilter filter)
            : this(url, property, argument, data, handler, polltime, filter, false)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, EventFilter filter, EventPriority priority)
            : this(url, property, argument, data, handler, polltime, filter, false, priority)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, bool sendError)
            : this(url, property, argument, data, handler, polltime, EventFilter.None, sendError)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, bool sendError, EventPriority priority)
            : this(url, property, argument, data, handler, polltime, EventFilter.None, sendError, priority)
        {
        }
        // lint - uint > this isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, EventFilter filter, bool sendError)
            : this(url, property, argument, data, handler, polltime, filter, sendError, EventPriority.Normal)
        {
        }
        // lint - uint > ttimeout isnt used anywhere - its here to keep API the same.
        public DataSubscription(string url, string property, string argument, bool data, EventServerHandler handler, uint polltime, EventFilter filter, bool sendError, EventPriority priority)
            : base(SubscriptionType.Filtered, 0, handler, polltime, sendError, priority)
        {
            _url = url;
            _property = property;
            _argument = argument;
            _data = data;
            _filter = filter;
        }

        //
        // handy properties to get information from EventServer.Notification
        //
        public string Url
        {
            get { return _url; }
        }

        public string Property
        {
            get { return _property; }
        }

        public string Argument
        {
            get { return _argument; }
        }
        public bool Data
        {
            get { return _data; }
        }

        public EventFilter Filter
        {
            get { return _filter; }
        }

        public override string ToString()
        {
            return string.Format("User: {3} Url: {0} Prop: '{1}' Arg: '{2}' Time: {4}",
                                 Url, Property, Argument, Userdef, Polltime);
        }
    }
    #endregion

    #region Sync
    internal class Sync : FPBase
    {
        [DllImport("AdaptBoot.dll", EntryPoint = "WaitForSync")]
        static extern int AdtWaitForSync(int client, int timeout);
        private int _client;
        /// <summary>
        /// The flag is static, so once any instance has synchronised, later instances do not queue
        /// a wait. Instances created before the first wait finishes each queue their own wait.
        /// </summary>
        static bool _bSync;

        public Sync(int client)
        {
            try
            {
                _client = client;

                if (!_bSync)
                {
                    // The wait runs on the framework thread pool so the constructor does not block
                    // for up to 30 seconds.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(WaitForSync));
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Sync.cs", "Sync", e);
            }
        }

        private void WaitForSync(object data)
        {
            try
            {
                // The timeout is 30000 ms. A negative result counts as failure, and only a
                // non-negative result activates delivery for this client.
                int res = AdtWaitForSync(_client, 30000);   // wait for 30s
                if (res >= 0)
                {
                    _bSync = true;
                    EventServer.Activate(_client);
                }
                else
                {
                    // The error code is printed in hex.
                    NetTrace.Write(String.Format("[Dcl.EventServer] WaitForSync FAILED (error code: {0:X})\n", res));
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Sync", e);
            }
        }
    }
    #endregion Sync


    /// <summary>
    /// ThreadPool - special implementation for Event Server
    /// It uses a private queue where a cirtain priority ruler is applied using
    /// BufferMonitor class to check the queue for discardable (id.g. "Environment::TickCount" changed)
    /// For performance and robustness reasons (hosting inside emebedded systems where stack sizes are huge) a
    /// special thread implementation had to be implmeneted.
    /// </summary>
    #region ThreadPool
    /// lint - Dispose isnt implemented in ThreadPool.cs - this is a limitation of .NET CF
    /// http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx - .NET CF does not support Dispose() on Threads.
    /// http://msdn.microsoft.com/en-us/library/xx098baf(v=vs.90,d=hv.2).aspx - .NET CF doesn't support IDisposable
    /// Hence class ThreadPool cannot implement the IDisposable interface.

    internal class ThreadPool : FPBase
    {
        public const int StdThreadCount = 3;

        List<Worker> _pool;
        JobQueue _queue;
        AutoResetEvent _evtEventLog;
        AutoResetEvent _evtTpx;
        AutoResetEvent _evtMastership;
        AutoResetEvent _evtHighLowNormal;

        //
        // Ctor
        //
        public ThreadPool()
        {
            try
            {
                _evtEventLog = new AutoResetEvent(false);
                _evtTpx = new AutoResetEvent(false);
                _evtMastership = new AutoResetEvent(false);
                _evtHighLowNormal = new AutoResetEvent(false);
                List<JobQueueSettings> queueSettings = new List<JobQueueSettings>();

                // The order here defines the queue indices (High 0, Normal 1, Low 2, EventLog 3,
                // Tpx 4, Mastership 5) and must match the EventPriority values. High, Normal and
                // Low share one event because one group of workers serves all three.
                queueSettings.Add(new JobQueueSettings(20, _evtHighLowNormal, "High"));
                queueSettings.Add(new JobQueueSettings(20, _evtHighLowNormal, "Normal"));
                queueSettings.Add(new JobQueueSettings(20, _evtHighLowNormal, "Low"));
                queueSettings.Add(new JobQueueSettings(5, _evtEventLog, "EventLog"));
                queueSettings.Add(new JobQueueSettings(20, _evtTpx, "Tpx"));
                queueSettings.Add(new JobQueueSettings(10, _evtMastership, "Mastership"));

                _queue = new JobQueue(queueSettings);

                _pool = new List<Worker>();

                // EventLog, Tpx and Mastership each get one dedicated worker, so a slow handler of
                // one kind cannot hold up the others.
                _pool.Add(new Worker(_queue, "ThreadPool_EventLog", _evtEventLog, new EventPriority[] { EventPriority.EventLog }));  // eventlog thread
                _pool.Add(new Worker(_queue, "ThreadPool_Tpx", _evtTpx, new EventPriority[] { EventPriority.Tpx }));    // tpx thread
                _pool.Add(new Worker(_queue, "ThreadPool_Mastership", _evtMastership, new EventPriority[] { EventPriority.Mastership }));

                // StdThreadCount workers share the High/Normal/Low event. Worker.Close relies on
                // that same count to wake all of them.
                for (int i = 0; i < StdThreadCount; i++)
                    _pool.Add(new Worker(_queue, "ThreadPool_" + i.ToString(), _evtHighLowNormal, new EventPriority[] { EventPriority.High, EventPriority.Normal, EventPriority.Low }));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ThreadPool", e);
            }
        }

        //
        // QueueUserWorkItem - put this on prio queue
        //
        public bool QueueUserWorkItem(WaitCallback callback, object data)
        {
            bool res = false;

            try
            {
                // Job takes its priority from the Notification's subscription, so a callback's
                // data decides which queue and which workers run it.
                Job job = new Job(callback, data);

                res = _queue.Enqueue(job);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "QueueUserWorkItem", e);
            }
            return res;
        }

        //
        // Close - close down thread pool and omptor
        //
        public void Close()
        {
            try
            {
                // close work queue and free up workers
                CloseWorkers();

                _queue.Close();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Close", e);
            }
        }

        //
        // CloseWorkers
        //
        private void CloseWorkers()
        {
            try
            {
                if (_pool != null)
                {
                    NetTrace.Write("[Dcl.EventServer] Closing thread pool workers...\n");
                    // Every worker gets its exit flag first, so that whichever thread the Close
                    // signals wake, it finds the flag already set.
                    for (int i = 0; i < _pool.Count; i++)
                    {
                        // lint - null is a valid case
                        if (_pool[i] != null)
                        {
                            _pool[i].Exit();
                        }
                    }
                    for (int i = 0; i < _pool.Count; i++)
                    {
                        // lint - null is a valid case
                        if (_pool[i] != null)
                        {
                            _pool[i].Close();
                            _pool[i] = null;
                        }
                    }
                    _pool.Clear();
                    _pool = null;

                    // The events are closed only after all workers have been signalled, because
                    // workers blocked in WaitOne need them until then.
                    if (_evtMastership != null)
                    {
                        _evtMastership.Close();
                        _evtMastership = null;
                    }

                    if (_evtTpx != null)
                    {
                        _evtTpx.Close();
                        _evtTpx = null;
                    }

                    if (_evtEventLog != null)
                    {
                        _evtEventLog.Close();
                        _evtEventLog = null;
                    }

                    if (_evtHighLowNormal != null)
                    {
                        _evtHighLowNormal.Close();
                        _evtHighLowNormal = null;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CloseWorkers", e);
            }
        }

        #region Helpers

        //
        // JobQueueSettings - Private queue settings
        //
        internal struct JobQueueSettings
        {
            public int QueueSize;
            public AutoResetEvent Event;
            public string Name;

            public JobQueueSettings(int queueSize, AutoResetEvent evt, string name)
            {
                QueueSize = queueSize;
                Event = evt;
                Name = name;
            }
        }

        //
        // Job - primary type for thread pool based jobs. "callback" can only be one.
        //
        internal class Job : FPBase
        {
            public readonly int TickCount;
            WaitCallback _method;
            object _data;
            EventPriority _priority;
            public bool Ignore;

            public Job(WaitCallback method, object data)
            {
                // The creation time is taken before validation, so even a job that fails
                // validation carries a timestamp.
                TickCount = Environment.TickCount;   // 'senior'

                // On bad input the job stays without a method and without data, and Execute then
                // does nothing.
                if (method != null && data != null)
                {
                    _method = method;

                    if (data is EventServer.Notification)
                    {
                        _data = data;
                        EventServer.Notification note = (EventServer.Notification)data;
                        _priority = note.Sub.Priority;
                    }
                    else
                        ExceptionHelp.GenerateException(this, "Job", "Invalid argument (data is not a Notification)");
                }
                else
                    ExceptionHelp.GenerateException(this, "Job", "Invalid argument (method or data)");
            }

            public EventPriority Priority
            {
                get
                {
                    return _priority;
                }
            }

            public object Data
            {
                get { return _data; }
            }

            //
            // Execute - main entry when thread in the pool is executed
            //
            public void Execute(long id)
            {
                try
                {
                    if (_method != null)
                    {
                        _method(_data);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Execute", e);
                }
            }

            public override string ToString()
            {
                string str = string.Empty;
                try
                {
                    str = base.ToString();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "ToString", e);
                }
                return str;
            }
        }

        //
        // Worker - we allow max N number to run the in ThreadPool
        //
        internal class Worker : FPBase
        {
            bool _bExit;
            Thread _worker;
            long _id;
            // ThreadPool:static_reader - the static keyword is - unfortunately - necessary here.
            static long _count = 1;
            JobQueue _queue;
            AutoResetEvent _evt;
            EventPriority[] _prioQueues;

            /// <summary>Ctor Worker</summary>
            /// <param name="queue">Is the global network debug service queue reference where it is safe read/write.</param>
            public Worker(JobQueue queue, string name, AutoResetEvent evt, EventPriority[] prioQueues)
            {
                // lint - possible race condition as bExit is not locked before accessed
                // worker is not resumed when active like MS solution. Thread function
                // stops when checks exit and see it is true which means all jobs are done.
                try
                {
                    _id = _count++;   // this is a inmemory reg id which is unique for each thread loaded
                    _evt = evt;
                    _prioQueues = prioQueues;
                    _queue = queue;
                    _bExit = false;
                    _worker = new Thread(new ThreadStart(this.Work));
                    _worker.Name = name;
                    _worker.Start();
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException("ThreadPool.cs", "Worker", e);
                }
            }

            //
            // Close - signal the worker so it wakes up and sees the exit flag
            //
            public void Close()
            {
                try
                {
                    for (int i = 0; i < ThreadPool.StdThreadCount; i++)
                    {
                        _evt.Set();
                        Thread.Sleep(10);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Close", e);
                }
            }

            public void Exit()
            {
                try
                {
                    _bExit = true;
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Exit", e);
                }
            }

            //
            // Work - main thread body
            //
            private void Work()
            {
                try
                {
                    while (!_bExit)
                    {
                        try
                        {
                            // The queue is polled before waiting, so jobs queued while the worker
                            // was busy run without needing a new signal.
                            Job job = _queue.Dequeue(_prioQueues);

                            if (job == null)
                            {
                                _evt.WaitOne();
                                // A wake-up caused by Close must not pick up a job, so the exit
                                // flag is checked again after the wait.
                                if (!_bExit)
                                {
                                    job = _queue.Dequeue(_prioQueues);
                                }
                            }

                            // Once exit is set, a job already taken from the queue is not
                            // executed.
                            if (!_bExit)
                            {
                                if (job != null)
                                {
                                    job.Execute(_id);
                                }
                                // release cpu slot
                                System.Threading.Thread.Sleep(0);
                            }
                        }
                        // if we get any exception still allow thead to keep running.
                        catch (Exception e)
                        {
                            ExceptionHelp.HandleException(this, "Work", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.HandleException(this, "Work", e);
                }
            }
        }
        #endregion Helpers
    }
    #endregion ThreadPool
}
