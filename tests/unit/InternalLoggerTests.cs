/*
 * Tests that InternalLogger writes into files under GetHomePath("InnerLogs"). Each test writes a
 * fresh GUID mark and looks for it, so older contents of the shared files don't matter.
 */
using System;
using System.IO;
using AjaxControlToolkit.LongOperations;
using Xunit;

namespace ControlToolkitExtended.Tests
{
    public class InternalLoggerTests
    {
        private static string LogOf(string fileName)
        {
            return File.ReadAllText(Path.Combine(InternalLogger.GetHomePath("InnerLogs"), fileName));
        }

        [Fact]
        public void MessagesLandInTheFileOfTheirCategory()
        {
            string mark = Guid.NewGuid().ToString();

            InternalLogger.WriteMessage("plain " + mark, "plaincategory");
            InternalLogger.WriteMessage("dotted " + mark, "dotted.category.v2");
            InternalLogger.WriteCustomMessage("empty " + mark, "");

            // The expected file names show the rule being tested: "dotted.category.v2" goes to
            // dotted.category.txt, with the part after the last dot dropped, and an empty category
            // goes to undefined.txt. The custom message is checked without the "Messages: "
            // prefix.
            Assert.Contains("Messages: plain " + mark, LogOf("plaincategory.txt"));
            Assert.Contains("Messages: dotted " + mark, LogOf("dotted.category.txt"));
            Assert.Contains("empty " + mark, LogOf("undefined.txt"));
        }

        [Fact]
        public void ExceptionHandlerWritesExceptionFile()
        {
            string mark = Guid.NewGuid().ToString();

            // A page name is passed so the test can check it appears in the file, along with the
            // message and the short type name.
            InternalLogger.ExceptionHandler(new InvalidOperationException(mark), "TestPage.aspx");

            string log = LogOf("exception.txt");
            Assert.Contains("Error message: " + mark, log);
            Assert.Contains("Execution page name: TestPage.aspx", log);
            Assert.Contains("Error type: InvalidOperationException", log);
        }
    }
}
