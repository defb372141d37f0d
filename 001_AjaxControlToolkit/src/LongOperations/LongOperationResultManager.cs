/*
 * Keeps the state of long operations per session and operation id. A state is held in the ASP.NET
 * session, or in binary files in a LongOperationsStorage folder under the application when no
 * session is reachable. One shared instance serves all callers, and locking on it guards every
 * session and file access. SetOperationState writes to the session when one exists, otherwise to a
 * file. GetOperationState first takes and deletes a matching file, copying its contents into the
 * session, then falls back to the session and finally to a NotFound result. Reads use a binder
 * that limits which types a file may rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Web;

namespace AjaxControlToolkit.LongOperations
{
    internal sealed class LongOperationResultManager : IOperationResultSynchronizer
    {
        /// <summary>
        /// Joins the session id and the operation id into one key, used as both session key and
        /// file name: "abc" and "42" give "abc~!~42". ClearOperationStates matches entries by the
        /// prefix "abc~!~".
        /// </summary>
        private static readonly string IdSeperator = "~!~";

        /// <summary>
        /// How many times a state file is tried before its last error is thrown.
        /// </summary>
        private static readonly int FileAttempts = 10;

        /// <summary>
        /// Holds the one shared instance, built by this nested class's type initializer; Instance
        /// returns it, and every lock in the class uses it.
        /// </summary>
        private class InstanceInitializer
        {
            internal static readonly LongOperationResultManager instance =
                new LongOperationResultManager();
        }

        /// <summary>
        /// Limits deserialized types to this assembly and to core-library types in System,
        /// System.Collections and System.Collections.Generic, and rejects delegates and
        /// DelegateSerializationHolder. Any other type throws SerializationException, which
        /// GetDataFromIsolatedStorage treats as no stored state.
        /// </summary>
        private sealed class OperationStateBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes an unresolvable type come back as null instead of throwing,
                // so it falls into the rejection below.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);

                bool allowed = type != null
                    && !typeof(Delegate).IsAssignableFrom(type)
                    && (type.Assembly == typeof(UpdatePanelExtenderEventArgs).Assembly
                        || (type.Assembly == typeof(object).Assembly
                            && (type.Namespace == "System" || type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic")
                            && type.Name != "DelegateSerializationHolder"));

                if (!allowed)
                {
                    throw new SerializationException("Unexpected type in stored operation state: " + typeName);
                }

                return type;
            }
        }

        private LongOperationResultManager()
        {
        }

        public static LongOperationResultManager Instance
        {
            get
            {
                return InstanceInitializer.instance;
            }
        }

        public static string GetHomePath(string realationFilePath)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, realationFilePath);
        }

        /// <summary>
        /// Overwrites the file for this key; SetOperationState calls it only when no session is
        /// available.
        /// </summary>
        private void StoreDataToIsolatedStorage(string sessionID, string processGUID, UpdatePanelExtenderEventArgs e)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.SkipAuthorization = true;
            }

            // ChangeExtension replaces whatever follows the last dot of the key, so "abc" with
            // "1.5" gives abc~!~1.xml, the same file as "1.7". The content is binary despite the
            // extension.
            string localFileName = Path.ChangeExtension(GetFullProcessGUID(sessionID, processGUID), ".xml");

            if (!Directory.Exists(GetHomePath(@"LongOperationsStorage")))
            {
                Directory.CreateDirectory(GetHomePath(@"LongOperationsStorage"));
            }

            // The same lock covers reads, clears and session access, so a reader in this process
            // never sees a half-written file.
            lock (Instance)
            {
                bool funcReturn = false;
                int attempts = 0;
                // Retries a failed write; the last attempt's error or a thread abort ends the loop.
                while (!funcReturn)
                {
                    try
                    {
                        string path = Path.Combine(GetHomePath(@"LongOperationsStorage\"), localFileName);
                        // Deleting first lets CreateNew succeed; CreateNew throws if the file
                        // already exists.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        using (FileStream f = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                        {
                            BinaryFormatter binFormatter = new BinaryFormatter();
                            binFormatter.Serialize(f, e);
                            f.Flush();
                        }

                        funcReturn = true;
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        // Up to ten attempts; the tenth failure is rethrown with its original
                        // stack.
                        if (++attempts == FileAttempts)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the stored state: a successful read deletes the file, so a second call for the
        /// same key returns null unless the state was written again.
        /// </summary>
        private UpdatePanelExtenderEventArgs GetDataFromIsolatedStorage(string sessionID, string processGUID)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.SkipAuthorization = true;
            }

            UpdatePanelExtenderEventArgs eventArgs = null;

            string localFileName = Path.ChangeExtension(GetFullProcessGUID(sessionID, processGUID), ".xml");

            string path = Path.Combine( GetHomePath(@"LongOperationsStorage\"), localFileName);

            lock (Instance)
            {
                if (File.Exists(path))
                {
                    bool funcResult = false;
                    int attempts = 0;

                    // Retries a failed read or delete; the last attempt's error ends the loop.
                    while (!funcResult)
                    {
                        try
                        {
                            // FileShare.Read lets others read the file but not write to it while
                            // it is open.
                            using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                            {
                                BinaryFormatter binFormatter = new BinaryFormatter();
                                binFormatter.Binder = new OperationStateBinder();
                                // A stored object of another allowed type gives null here, and its
                                // file is still deleted.
                                eventArgs = binFormatter.Deserialize(f) as UpdatePanelExtenderEventArgs;
                            }

                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }

                            funcResult = true;
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (SerializationException)
                        {
                            funcResult = true;
                        }
                        catch (Exception)
                        {
                            // Other errors, such as the file being held open elsewhere, are
                            // retried up to ten times before being rethrown.
                            if (++attempts == FileAttempts)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            return eventArgs;
        }

        /// <summary>
        /// Deletes every file named with the session's prefix; files that cannot be deleted are
        /// left, and their errors are ignored.
        /// </summary>
        private void ClearDataFromIsolatedStorage(string sessionID)
        {
            if (HttpContext.Current != null)
            {
                HttpContext.Current.SkipAuthorization = true;
            }

            lock (Instance)
            {
                string homePath = Path.GetFullPath(GetHomePath(@"LongOperationsStorage\"));
                if (!Directory.Exists(homePath))
                {
                    return;
                }

                // The search pattern is the session id followed by "~!~*.xml". GetFiles returns
                // full paths, which Path.Combine keeps unchanged because they are rooted.
                string[] files = Directory.GetFiles(homePath, Path.ChangeExtension(GetFullProcessGUID(sessionID, "*"), ".xml"));
                
                if (files != null && files.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        try
                        {
                            File.Delete(Path.Combine(homePath, files[i]));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Returns null when there is no request or no session state, for example on a worker
        /// thread; the public methods then rely on files alone.
        /// </summary>
        private static HttpContext GetCurrentContext()
        {
            if ((HttpContext.Current != null) && (HttpContext.Current.Session != null))
            {
                return HttpContext.Current;
            }
            return null;
        }

        private static string GetFullProcessGUID(string sessionID, string processGUID)
        {
            return sessionID + IdSeperator + processGUID;
        }

        /// <summary>
        /// Never returns null. A file result is copied into the session so later polls still find
        /// it after the file is deleted. Otherwise the session entry is used, and with neither a
        /// NotFound result is built.
        /// </summary>
        public UpdatePanelExtenderEventArgs GetOperationState(string sessionID, string processGUID)
        {
            UpdatePanelExtenderEventArgs args;
            HttpContext ctx = GetCurrentContext();

            args = GetDataFromIsolatedStorage(sessionID, processGUID);

            if (args != null)
            {
                if (ctx != null)
                {
                    lock (Instance)
                    {
                        ctx.Session[GetFullProcessGUID(sessionID, processGUID)] = args;
                    }
                }
            }
            else
            {
                if (ctx != null)
                {
                    string key = GetFullProcessGUID(sessionID, processGUID);
                    lock (Instance)
                    {
                        if (ctx.Session[key] != null)
                        {
                            args = ctx.Session[key] as UpdatePanelExtenderEventArgs;
                            if (args == null)
                            {
                                // A non-null entry of another type under this key is treated as an
                                // error, not as a missing result.
                                throw new Exception("The object stored in session is not UpdatePanelExtenderEventArgs");
                            }
                        }
                    }
                }
            }

            if (args == null)
            {
                args = new UpdatePanelExtenderEventArgs("No result found", DateTime.Now, ExecutionResultState.NotFound);
            }

            return args;
        }

        /// <summary>
        /// With a session, the current session's id replaces the given sessionID in the key.
        /// Without one, the state goes to a file under the given id.
        /// </summary>
        public void SetOperationState(string sessionID, string processGUID, UpdatePanelExtenderEventArgs e)
        {
            HttpContext ctx;

            if ((ctx = GetCurrentContext()) != null)
            {
                lock (Instance)
                {
                    sessionID = ctx.Session.SessionID;
                    ctx.Session[GetFullProcessGUID(sessionID, processGUID)] = e;
                }
            }
            else
            {
                StoreDataToIsolatedStorage(sessionID, processGUID, e);
            }
        }

        public void ClearOperationStates(string sessionID)
        {
            HttpContext ctx;

            if ((ctx = GetCurrentContext()) != null)
            {
                lock (Instance)
                {
                    // Keys.Count is read on every pass, and i steps back after each removal
                    // because later keys shift down one place.
                    for (int i = 0; i < ctx.Session.Keys.Count; ++i)
                    {
                        string key = ctx.Session.Keys[i];

                        if (key.StartsWith(sessionID + IdSeperator))
                        {
                            ctx.Session.Remove(key);
                            i--;
                        }
                    }
                }
            }

            // Files are cleared whether or not a session exists.
            ClearDataFromIsolatedStorage(sessionID);
        }

    }
}
