/*
 * Tests LongOperationResultManager.Instance, which is expected to keep each operation state in a
 * file named sessionID~!~processGUID.xml under GetHomePath("LongOperationsStorage"). Each test
 * uses new GUIDs, so the tests don't meet through the shared folder. The tests cover read-once
 * behaviour, clearing by session, refusal of a file of another type, and I/O errors that must end
 * the retries.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using AjaxControlToolkit;
using AjaxControlToolkit.LongOperations;
using Xunit;

namespace ControlToolkitExtended.Tests
{
    public class LongOperationResultManagerTests
    {
        /// <summary>
        /// This is serializable so BinaryFormatter can write it into a state file, giving a file
        /// the manager is expected to refuse.
        /// </summary>
        [Serializable]
        public class OtherState
        {
        }

        private static readonly LongOperationResultManager Manager = LongOperationResultManager.Instance;

        private static string StateFile(string sessionID, string processGUID)
        {
            // The "N" session format is 32 hex digits without hyphens, so the name reads like "<32
            // digits>~!~<guid>.xml".
            return Path.Combine(LongOperationResultManager.GetHomePath("LongOperationsStorage"), sessionID + "~!~" + processGUID + ".xml");
        }

        // Runs the call on a thread of its own and gives what it threw; a call still retrying after
        // ten seconds is aborted, so that it releases the store's lock, and fails the test.
        private static Exception ThrownWithin(Action action)
        {
            Exception thrown = null;
            // The exception is kept in the closure because an exception on another thread wouldn't
            // reach the test.
            Thread thread = new Thread(() => { try { action(); } catch (Exception e) { thrown = e; } });
            thread.Start();
            if (!thread.Join(10000))
            {
                thread.Abort();
                Assert.Fail("The call still retries");
            }
            return thrown;
        }

        [Fact]
        public void StoredStateIsReadBackOnceFromItsFile()
        {
            string session = Guid.NewGuid().ToString("N"), process = Guid.NewGuid().ToString();

            Manager.SetOperationState(session, process, new UpdatePanelExtenderEventArgs("result", DateTime.Now, ExecutionResultState.Successed));

            Assert.True(File.Exists(StateFile(session, process)));
            UpdatePanelExtenderEventArgs first = Manager.GetOperationState(session, process);
            Assert.Equal(ExecutionResultState.Successed, first.ExecutionResultState);
            Assert.Equal("result", first.ExecutionResult);
            // The second read is expected to give NotFound, because the first read consumes the
            // stored state.
            Assert.Equal(ExecutionResultState.NotFound, Manager.GetOperationState(session, process).ExecutionResultState);
        }

        [Fact]
        public void ClearOperationStatesRemovesOnlyTheNamedSessionsFiles()
        {
            string cleared = Guid.NewGuid().ToString("N"), kept = Guid.NewGuid().ToString("N");
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            UpdatePanelExtenderEventArgs state = new UpdatePanelExtenderEventArgs("", DateTime.Now, ExecutionResultState.Executing);
            Manager.SetOperationState(cleared, first, state);
            Manager.SetOperationState(cleared, second, state);
            // The kept session shares the first process GUID with the cleared one. This shows
            // clearing goes by the session part of the name, not the process part.
            Manager.SetOperationState(kept, first, state);

            Manager.ClearOperationStates(cleared);

            Assert.False(File.Exists(StateFile(cleared, first)));
            Assert.False(File.Exists(StateFile(cleared, second)));
            Assert.True(File.Exists(StateFile(kept, first)));
        }

        [Fact]
        public void FileOfAnotherTypeIsRefusedAndLeftInPlace()
        {
            string session = Guid.NewGuid().ToString("N"), process = Guid.NewGuid().ToString();
            // The folder may not exist yet if no state has been written in this run.
            Directory.CreateDirectory(LongOperationResultManager.GetHomePath("LongOperationsStorage"));
            using (FileStream file = File.Create(StateFile(session, process)))
            {
                new BinaryFormatter().Serialize(file, new OtherState());
            }

            Assert.Equal(ExecutionResultState.NotFound, Manager.GetOperationState(session, process).ExecutionResultState);
            // The refused file is expected to stay on disk.
            Assert.True(File.Exists(StateFile(session, process)));
        }

        [Fact]
        public void AFileThatCanNotBeWrittenOrOpenedEndsTheRetriesWithTheError()
        {
            string session = Guid.NewGuid().ToString("N"), process = Guid.NewGuid().ToString();
            UpdatePanelExtenderEventArgs state = new UpdatePanelExtenderEventArgs("", DateTime.Now, ExecutionResultState.Executing);
            // A folder in the state file's place can't be written.
            Directory.CreateDirectory(StateFile(session, process));

            // Opening a folder's path as a file for writing throws UnauthorizedAccessException.
            // The call must give that back within ten seconds rather than retry.
            Assert.IsType<UnauthorizedAccessException>(ThrownWithin(() => Manager.SetOperationState(session, process, state)));

            Directory.Delete(StateFile(session, process));
            Manager.SetOperationState(session, process, state);
            // FileShare.None holds the file exclusively, so the manager's own open fails with an
            // IOException.
            using (new FileStream(StateFile(session, process), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.IsAssignableFrom<IOException>(ThrownWithin(() => Manager.GetOperationState(session, process)));
            }
            // Once the file is released, the state is still there, so the failed read didn't
            // consume it.
            Assert.Equal(ExecutionResultState.Executing, Manager.GetOperationState(session, process).ExecutionResultState);
        }
    }
}
