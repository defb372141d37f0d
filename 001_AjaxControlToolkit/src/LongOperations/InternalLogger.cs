/*
 * Writes diagnostic and exception text to per-category text files in an InnerLogs folder under the
 * application's base directory. DebugLogging, TraceLogging and WriteMessage wrap a message in a
 * header block with the time and client address. ExceptionHandler builds a similar block from an
 * exception. All of them end in WriteCustomMessage, which appends to the file. GetStackTrace walks
 * stack frames through GetFrameValue, which formats each frame with GetMethodInfo and
 * GetParametresInfo and skips the logger's own frames. A static lock object makes file appends
 * from different threads happen one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit.LongOperations
{
    /// <summary>
    /// Логгер :)
    /// </summary>
    public class InternalLogger
    {
        /// <summary>
        /// Shared by every WriteCustomMessage call, so appends from all categories go one at a
        /// time, not only appends to the same file.
        /// </summary>
        private static readonly object _writeLock = new object();

        public static void DebugLogging(string message)
        {
            WriteMessage(message, "debug");
        }

        public static void TraceLogging(string message)
        {
            WriteMessage(message, "trace");
        }

        /// <summary>
        /// Joins a relative path to the application domain's base directory, so "InnerLogs" becomes
        /// the InnerLogs folder under that directory.
        /// </summary>
        public static string GetHomePath(string realationFilePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, realationFilePath);
        }

        /// <summary>
        /// Formats a header block and passes it on; the category given here also becomes the file
        /// name.
        /// </summary>
        public static void WriteMessage(string message, string categoryName)
        {
            // Logged as the address when there is no current HTTP request, for example on a
            // background thread.
            string userAddress = "127.0.0.1";

            if (HttpContext.Current != null)
            {
                // Set before reading the request; WriteCustomMessage sets it again and its finally
                // block sets it back to false.
                HttpContext.Current.SkipAuthorization = true;
                userAddress = HttpContext.Current.Request.UserHostAddress;
            }
            
            var sb = new StringBuilder();
            sb.AppendLine("----------------------------------------");
            sb.AppendLine("TimeStamt: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
            sb.AppendLine("Remoite ip: " + userAddress);
            sb.AppendLine(@"Messages: " + message);
            sb.AppendLine("Category: " + categoryName);
            sb.AppendLine("----------------------------------------");

            WriteCustomMessage(sb.ToString(), categoryName);
        }

        /// <summary>
        /// Пишет информацию в папку InnerLogs в файл с именем категории
        /// </summary>
        public static void WriteCustomMessage(string message, string categoryName)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.SkipAuthorization = true;
            }

            FileStream fileStream = null;
            
            try
            {
                // A null or empty category is logged to undefined.txt, with the current stack
                // trace appended to the message.
                if (string.IsNullOrEmpty(categoryName))
                {
                    categoryName = "undefined";
                    message = message + "\n\n" + GetStackTrace(null, false);
                }
                
                // Keeps the text before the last dot, so "trace.old" writes to trace.txt; a name
                // without a dot is used whole.
                categoryName = categoryName.Substring(0, categoryName.LastIndexOf(".") >= 0 ? categoryName.LastIndexOf(".") : categoryName.Length);


                // Creates InnerLogs on first use; CreateDirectory does not fail if the folder
                // already exists.
                if (!Directory.Exists(GetHomePath(@"InnerLogs")))
                {
                    Directory.CreateDirectory(GetHomePath(@"InnerLogs"));
                }

                string path = GetHomePath(@"InnerLogs\") + categoryName + ".txt";
                // One writer at a time: a second open of the same file would fail while the first
                // is still writing.
                lock (_writeLock)
                {
                    // Append creates the file when it is missing and otherwise writes after the
                    // existing content.
                    fileStream = new FileStream(path, FileMode.Append, FileAccess.Write);
                    // Entries are written as UTF-16 text.
                    var sw = new StreamWriter(fileStream, System.Text.Encoding.Unicode);
                    sw.WriteLine(message);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures inside the try are swallowed and only their message goes to the
                // console, so a failed write does not throw to the caller.
                Console.Write(ex.Message);
            }
            finally
            {
                if (HttpContext.Current != null)
                {
                    // The flag ends up false whatever its value on entry, including for callers
                    // such as WriteMessage that set it themselves.
                    HttpContext.Current.SkipAuthorization = false;
                }

                // Closing a stream the writer already closed has no effect; this also releases the
                // file when writing threw partway through.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                
            }
        }

        /// <summary>
        /// Logs with no page name, so the page line is left out of the entry.
        /// </summary>
        public static void ExceptionHandler(Exception exception)
        {
            ExceptionHandler(exception, string.Empty);
        }

        public static void ExceptionHandler(Exception exception, string pageName)
        {
            // Frames the exception passed through, formatted by GetStackTrace; with a null
            // exception it holds the current stack instead.
            string currentStackTrace = GetStackTrace(exception, false);

            string userAddress = "127.0.0.1";

            if (HttpContext.Current != null)
            {
                HttpContext.Current.SkipAuthorization = true;
                userAddress = HttpContext.Current.Request.UserHostAddress;
            }
            
            var sb = new StringBuilder();
            sb.AppendLine("----------------------------------------");
            sb.AppendLine("TimeStamt: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
            if (!string.IsNullOrEmpty(pageName))
            {
                sb.AppendLine("Execution page name: " + pageName);
            }
            // A null exception still writes a block, holding only the time, address and category.
            if (exception != null)
            {
                sb.AppendLine("Error message: " + exception.Message);
                sb.AppendLine("Error stack trace: " + currentStackTrace);
                sb.AppendLine("Error inner stack trace: " + exception.StackTrace);
                sb.AppendLine("Error source: " + exception.Source);
                sb.AppendLine("Error type: " + exception.GetType().Name);
                sb.AppendLine("Help Link: " + exception.HelpLink);
            }
            sb.AppendLine("Remoite ip: " + userAddress);
            sb.AppendLine("Category: Error");
            sb.AppendLine("----------------------------------------");

            // All exception entries share exception.txt.
            WriteCustomMessage(sb.ToString(), "exception");
        }

        
        /// <summary>
        /// Builds a parameter list such as "String name, ref Int32&amp; count, out Boolean&amp; ok"
        /// from the method's metadata.
        /// </summary>
        private static string GetParametresInfo(MethodBase mb)
        {
            string parametsString = string.Empty;

            ParameterInfo[] pars = mb.GetParameters();
            if (pars != null)
            {
                for (int i = 0; i < pars.Length; ++i)
                {
                    ParameterInfo pr = pars[i];
                    // Return-value parameters are not part of the call signature.
                    if (pr.IsRetval)
                        continue;      

                    string parameterName = pr.Name;
                    
                    // Out parameters are also by-ref, so out is checked first to keep them from
                    // being labelled ref.
                    if (pr.IsOut)
                    {
                        parametsString += "out ";
                    } 
                    else if (pr.ParameterType.IsByRef)
                    {
                        parametsString += "ref ";
                    }
                    // For by-ref types, ParameterType.Name ends in an ampersand, for example
                    // Int32&.
                    parametsString += pr.ParameterType.Name + " " + parameterName + ", ";
                }

                // Drops the trailing comma and space: "Int32 a, " (length 9) becomes "Int32 a". An
                // empty list stays empty.
                if (parametsString.Length > 3)
                {
                    parametsString = parametsString.Substring(0, parametsString.Length - 2);
                }
            }
            return parametsString;
        }



        /// <summary>
        /// Gives the namespace-qualified type plus the method name. For example,
        /// List&lt;int&gt;.Add becomes System.Collections.Generic.List`1&lt;System.Int32&gt;.Add,
        /// since Type.Name keeps the backtick arity of generic types.
        /// </summary>
        private static string GetMethodInfo(MethodBase method)
        {
            string result = string.Empty;
            Type t = method.DeclaringType;

            if (t.IsGenericType)
            {
                Type[] args = t.GetGenericArguments();
                result = result + t.Namespace + ".";
                result = result + t.Name + "<";
                if (args != null)
                {
                    for (int i = 0; i < args.Length; ++i)
                    {
                        // Type.ToString writes each argument's full name; TrimEnd then removes the
                        // last comma.
                        result += args[i] + ",";
                    }
                    result = result.TrimEnd(',');
                }
                result += ">";
            }
            else
            {
                result += t.FullName;
            }
            result += ".";


            if (method.IsGenericMethod)
            {
                Type[] args = method.GetGenericArguments();
                result = result + method.Name + "<";
                if (args != null)
                {
                    for (int i = 0; i < args.Length; ++i)
                    {
                        result += args[i] + ",";
                    }
                    result = result.TrimEnd(',');
                }
                result += ">";
            }
            else
            {
                result += method.Name;
            }

            return result;
        }

        /// <summary>
        /// Appends one formatted frame to sb and returns true. It returns false without appending
        /// for the logger's own frames, and for frames with no source file whose formatting throws.
        /// </summary>
        internal static bool GetFrameValue(StringBuilder sb, StackFrame sf)
        {
            bool codeFound = false;

            if (sf.GetMethod().DeclaringType != typeof(InternalLogger))
            {
                // A file name is known only when symbols are available and the StackTrace was
                // built with file info; location and line are then added.
                if (sf.GetFileName() != null)
                {
                    codeFound = true;
                    string file = sf.GetFileName() ?? "";
                    string line = sf.GetFileLineNumber().ToString() ?? "";

                    string parametsString = GetParametresInfo(sf.GetMethod());

                    string methodInfo = GetMethodInfo(sf.GetMethod());

                    sb.AppendFormat("at {0}({1}) \n\tin '{2}':line {3}", methodInfo, parametsString, file, line);
                }
                else
                {
                    try
                    {
                        string parametsString = GetParametresInfo(sf.GetMethod());

                        string methodInfo = GetMethodInfo(sf.GetMethod());

                        sb.AppendFormat("at {0}({1})", methodInfo, parametsString);

                        codeFound = true;
                    }
                    catch (Exception)
                    {
                        codeFound = false;
                    }
                }
            }
            return codeFound;
        }

        /// <summary>
        /// With onlyLast, returns only the first qualifying frame from the top of the stack, which
        /// is the most recent call. Otherwise it lists every qualifying frame from the outermost
        /// call inward, numbered "1 - ", "2 - " and so on.
        /// </summary>
        public static string GetStackTrace(Exception e, bool onlyLast)
        {
            StringBuilder sbResult = new StringBuilder();
            StringBuilder sb = new StringBuilder();

            StackTrace st;
             
            try
            {
                // Frame 0 is this method itself; GetFrameValue skips it because it belongs to the
                // logger.
                st = new StackTrace(0, true);

                if (e != null)
                {
                    // With an exception, the exception's own frames replace the current stack.
                    st = new StackTrace(e, true);
                }
                
                int count = 0;
                try
                {
                    if (onlyLast)
                    {
                        for (int i = 0; i < st.FrameCount; ++i)
                        {
                            StackFrame sf = st.GetFrame(i);

                            if (GetFrameValue(sb, sf))
                            {
                                sbResult.Append(sb.ToString());
                                sb.Remove(0, sb.Length);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Counting down runs from the outermost frame to the innermost, so entry 1
                        // is where the traced call chain began.
                        for (int i = st.FrameCount - 1; i >= 0; i--)
                        {
                            StackFrame sf = st.GetFrame(i);

                            if (GetFrameValue(sb, sf))
                            {
                                count++;

                                // Puts a line break before every entry except the first.
                                if (count != 1)
                                {
                                    sbResult.Append("\r\n");
                                }

                                sbResult.Append(count + " - " + sb);

                                sb.Remove(0, sb.Length);
                            }

                        }
                    }
                    // When every frame was skipped, falls back to the runtime's own trace text.
                    if (sbResult.Length == 0)
                    {
                        sbResult.Append(st.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
                // If building the trace failed outright, the exception's own stack text is used,
                // or an empty string when there is no exception.
                if (e != null)
                {
                    sbResult.Append(e.StackTrace);
                }
                
            }
            return sbResult.ToString();
        }
    }
}
