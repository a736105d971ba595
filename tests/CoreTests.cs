/*
 * Tests three core services: error-text lookup in the exception manager, message delivery through
 * the dispatcher to a subscriber, and ordered execution in the work item queue. The manager and
 * dispatcher tests create the static singleton, use it through Instance and delete it in a finally
 * block, so each test starts without one. Test parallelization is disabled for the whole assembly,
 * so no two tests use these shared singletons at the same time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyleNor.Tests
{
    public class ExceptionManagerTests
    {
        [Fact]
        public void LooksUpTextsByUnitAndFallsBackToTheCommonTables()
        {
            CExceptionManager.Create();
            try
            {
                CExceptionManager manager = CExceptionManager.Instance;
                Assert.Equal(InternalErrorMessages.Timeout, manager.GetErrorText(ID.Id, ID.IdeTimeout));
                // a package without an own text for the id finds it in the exception management table
                Assert.Equal(InternalErrorMessages.InvalidState, manager.GetErrorText(EPackages.GeoModel, ID.IdeInvalidState));
                // With no text for the id in any table, the manager builds a message from the
                // module name and the id, e.g. GeoModel and 4711 give exactly this string.
                Assert.Equal("Undefined error text for module=GeoModel ide=4711", manager.GetErrorText(EPackages.GeoModel, 4711));
                // An unknown unit name gives the undefined-text message even for an id that has a
                // text under ID.Id, so the lookup depends on the unit as well as the id.
                Assert.StartsWith("Undefined error text for unit", manager.GetErrorText("no.such.unit", ID.IdeTimeout));
            }
            finally
            {
                CExceptionManager.Delete();
            }
        }
    }

    public class DispatcherTests
    {
        [Fact]
        public void DeliversAMessageToTheSubscriberAndHandsBackItsResult()
        {
            CDispatcher.Create();
            try
            {
                CDispatcherMessage received = null;
                // The subscriber keeps the message and completes the sender's SyncObject with a
                // confirm answer.
                CDispatcher.Instance.MessageSend += (p_Message, p_Result) =>
                {
                    received = p_Message;
                    p_Result.SignalCompletion(new CMessageResultConfirm(EResultConfirm.eYes));
                };
                SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage(42, "more");

                // Synchronize returns the result the subscriber passed to SignalCompletion.
                CMessageResultConfirm confirm = Assert.IsType<CMessageResultConfirm>(result.Synchronize(1000));
                Assert.Equal(EResultConfirm.eYes, confirm.Result);
                Assert.Equal(42u, Assert.IsType<CPopupError>(received).ErrorID);
            }
            finally
            {
                CDispatcher.Delete();
            }
        }

        [Fact]
        public void AFailingSubscriberReachesTheSenderAndNoSubscriberCompletesAtOnce()
        {
            CDispatcher.Create();
            try
            {
                // With no subscriber attached, the returned SyncObject is already signalled, so a
                // sender does not wait for an answer that cannot come.
                Assert.True(CDispatcher.Instance.SendErrorMessage(1).IsSignalled);
                CDispatcher.Instance.MessageSend += (p_Message, p_Result) => { throw new InvalidOperationException("view gone"); };
                SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage(1);
                // SendErrorMessage itself did not throw; the subscriber's exception is rethrown
                // from Synchronize at the sender.
                Assert.Throws<InvalidOperationException>(() => result.Synchronize(1000));
            }
            finally
            {
                CDispatcher.Delete();
            }
        }
    }

    public class AsyncSubsystemTests
    {
        [Fact]
        public void WorkItemsRunInOrderAndAFailureGoesToTheErrorCallback()
        {
            List<string> done = new List<string>();
            string failedName = null;
            ManualResetEvent last = new ManualResetEvent(false);
            // The error callback receives the failing item's name and its exception.
            CWorkItemQueue queue = new CWorkItemQueue("test", (p_Name, p_Exception) => failedName = p_Name, null);
            try
            {
                queue.QueueWorkItem("first", p => done.Add((string)p), "a");
                queue.QueueWorkItem("broken", p => { throw new InvalidOperationException(); }, null);
                queue.QueueWorkItem("last", p => { done.Add((string)p); last.Set(); }, "b");
                // The last item still runs after the failing one, so a failure does not stop the
                // queue.
                Assert.True(last.WaitOne(2000));
                Assert.Equal(new[] { "a", "b" }, done);
                Assert.Equal("broken", failedName);
            }
            finally
            {
                queue.Shutdown();
            }
        }
    }
}
