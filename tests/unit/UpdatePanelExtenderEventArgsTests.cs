/*
 * Round-trips an UpdatePanelExtenderEventArgs through BinaryFormatter, with pauses around
 * serialization, for both the Error and Successed states, then checks that the result, state,
 * start time and elapsed seconds come back unchanged.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using AjaxControlToolkit;
using Xunit;

namespace ControlToolkitExtended.Tests
{
    public class UpdatePanelExtenderEventArgsTests
    {
        // Serializes the arguments a while after they were built, and reads them back a while later.
        private static UpdatePanelExtenderEventArgs RoundTrip(UpdatePanelExtenderEventArgs args)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            Thread.Sleep(1500);
            formatter.Serialize(stream, args);
            Thread.Sleep(1500);
            // Rewind the stream after writing so that Deserialize reads from the first byte.
            stream.Position = 0;
            return (UpdatePanelExtenderEventArgs)formatter.Deserialize(stream);
        }

        [Fact]
        public void EveryStateKeepsItsStopTimeThroughSerialization()
        {
            foreach (ExecutionResultState state in new[] { ExecutionResultState.Error, ExecutionResultState.Successed })
            {
                // A start ten seconds back gives a known elapsed time of 10.
                DateTime start = DateTime.Now.AddSeconds(-10);

                UpdatePanelExtenderEventArgs args = RoundTrip(new UpdatePanelExtenderEventArgs("result", start, state));

                Assert.Equal("result", args.ExecutionResult);
                Assert.Equal(state, args.ExecutionResultState);
                Assert.Equal(start, args.StartExecutionTime);
                // About three seconds pass in RoundTrip, so this expects 10, not 13, only if the
                // stop time is kept through serialization.
                Assert.Equal(10, args.TotalSeconds);
            }
        }
    }
}
