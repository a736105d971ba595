using System;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
  /// <summary>
  /// Keeps track of synchronization objects on a separate thread and 
  /// signals the result to the client SyncObj (sender of message).  
  /// This is used when dispatching a method call in a synchronous manner
  /// </summary>
  public class ThreadWorkSyncProxy : ThreadWork 
    {
        private static Hashtable livingProxies = new Hashtable();
        
        #region Constructors

        /// <summary>
        /// Construct a Thread Work object but do not start it
        /// </summary>
        public ThreadWorkSyncProxy(SyncObj serverSyncObj)
            : base("Sync Proxy")
        {
            this.serverSyncObj = serverSyncObj;
            clientSyncObj = new SyncObj(this);
            lock (livingProxies )
            {
                livingProxies.Add(this, this);
            }
            
        }

        #endregion

        #region Attributes

        private SyncObj clientSyncObj;
        private SyncObj serverSyncObj;
        private bool doCleanup = false;

        /// <summary>
        /// The sync object used by the sender of the message
        /// </summary>
        public SyncObj ClientSyncObj
        {
            get
            {
                return clientSyncObj;
            }
        }
        #endregion

        #region Overidden Doers

        /// <summary>
        /// Signal the server's SyncObj and wait for the thread to end
        /// </summary>
        public override void Terminate()
        {
            serverSyncObj.SignalCompletion();
            _Thread.Join();
        }

        #endregion

        #region OverideDoers

        /// <summary>
        /// Terminate all living proxies without notifying their clients
        /// </summary>
        public static void Cleanup()
        {
            IDictionaryEnumerator enumProxies = null;
            bool waitingForQuit = true;
            while (waitingForQuit)
            {
                ThreadWorkSyncProxy aProxy = null ;
                lock (livingProxies)
                {
                    enumProxies = livingProxies.GetEnumerator();
                    if (enumProxies.MoveNext())
                    {
                        aProxy = (ThreadWorkSyncProxy)enumProxies.Value;
                    }
                }
                if (aProxy != null )
                {
                    aProxy.doCleanup = true;
                    aProxy.Terminate();
                }
                else
                {
                    waitingForQuit = false;
                }
            }
        }
        /// <summary>
        /// Wait on the server's SyncObj and notify the client SyncObj    
        /// </summary>
        protected override void ThreadMain()
        {
                try
                {
                    if (!serverSyncObj.IsSignalled)
                    {
                        serverSyncObj.Synchronize();
                    }
                    if (!doCleanup )
                    {
                        serverSyncObj.HasException();

                        // get the result
                        if (serverSyncObj.HasResult())
                        {
                            clientSyncObj.SetResult (serverSyncObj.GetResultNoReset() );
                        }

                        // signal client it can continue
                        clientSyncObj.SignalCompletion();
                    }
                    Trace.WriteLine("Sync Object Proxy terminated");
                }
                catch (ExceptionCore ex)
                {
                    clientSyncObj.AttachException(ex);
                }
                catch (Exception ex)
                {
                    clientSyncObj.AttachException(new ExceptionNative ("CyleNor.Core.ExceptionManagement", 10101u, ex));
                }
                finally
                {
                    lock (livingProxies)
                    {
                        livingProxies.Remove(this);
                    }
                    clientSyncObj.ResetProxy();
                }
        }
        #endregion

    }

}
