using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.SuiteTools;

namespace SelviTix.Studio.Services
{
    /// <summary>
    /// What the first running instance of the program gets from later starts: their command line
    /// arguments.
    /// </summary>
    public interface ISingleAplicationArgumentProvider
    {
        event Action<string[]> ArgumentsReceived;
    }

    /// <summary>
    /// Tells whether this is the first running instance of the program (by a named mutex) and
    /// passes the arguments of a later instance to the first one through a named pipe.
    /// </summary>
    public class SingleInstance : ISingleAplicationArgumentProvider, IDisposable
    {
        private const int c_connectTimeout = 3000;

        private readonly string m_pipeName;
        private readonly Mutex m_mutex;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

        public SingleInstance(string id)
        {
            m_pipeName = "SingleInstance_" + id;
            m_mutex = new Mutex(true, "Local\\" + m_pipeName, out bool isFirst);
            IsFirstInstance = isFirst;
            if (IsFirstInstance)
                Task.Run(Listen);
        }

        public bool IsFirstInstance { get; }

        public event Action<string[]> ArgumentsReceived;

        /// <summary>Sends the arguments to the first instance; false when it can't be reached.</summary>
        public bool PassArgumentsToFirstInstance(string[] args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", m_pipeName, PipeDirection.Out))
                {
                    client.Connect(c_connectTimeout);
                    using (var writer = new StreamWriter(client))
                        writer.Write(string.Join("\n", args ?? new string[0]));
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("SingleInstance", e);
                return false;
            }
        }

        private void Listen()
        {
            while (!m_cancel.IsCancellationRequested)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(m_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        server.WaitForConnectionAsync(m_cancel.Token).Wait();
                        using (var reader = new StreamReader(server))
                        {
                            var args = reader.ReadToEnd().Split('\n').Where(a => a.Length > 0).ToArray();
                            ArgumentsReceived?.Invoke(args);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!m_cancel.IsCancellationRequested)
                        ErrorLogger.Log("SingleInstance", e);
                }
            }
        }

        public void Dispose()
        {
            m_cancel.Cancel();
            if (IsFirstInstance)
                m_mutex.ReleaseMutex();
            m_mutex.Dispose();
        }
    }
}
