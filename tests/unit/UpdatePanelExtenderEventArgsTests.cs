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
        private static UpdatePanelExtenderEventArgs RoundTrip(UpdatePanelExtenderEventArgs args, int pauseMilliseconds)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, args);
            Thread.Sleep(pauseMilliseconds);
            stream.Position = 0;
            return (UpdatePanelExtenderEventArgs)formatter.Deserialize(stream);
        }

        [Fact]
        public void OnlyAnErrorKeepsItsStopTimeThroughSerialization()
        {
            DateTime start = DateTime.Now.AddSeconds(-10);
            UpdatePanelExtenderEventArgs error = RoundTrip(new UpdatePanelExtenderEventArgs("failed", start, ExecutionResultState.Error), 1500);

            UpdatePanelExtenderEventArgs success = RoundTrip(new UpdatePanelExtenderEventArgs("done", DateTime.Now.AddSeconds(-10), ExecutionResultState.Successed), 1500);

            Assert.Equal("failed", error.ExecutionResult);
            Assert.Equal(ExecutionResultState.Error, error.ExecutionResultState);
            Assert.Equal(start, error.StartExecutionTime);
            Assert.Equal(10, error.TotalSeconds);
            Assert.Equal("done", success.ExecutionResult);
            Assert.Equal(11, success.TotalSeconds);
        }
    }
}
