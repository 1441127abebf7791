/*
 * Runs a named-pipe server that the game connects to, and exchanges length-prefixed messages with
 * it on background threads. Listen starts ListenForGame, which builds a security descriptor giving
 * the current user full control, then loops: it creates a pipe instance and waits in
 * ConnectNamedPipe for a client. Each connection is stored in connectedClient and served by a new
 * ReadFromPipe thread. That thread reads a 4-byte length and then the body, raises MessageRecieved
 * with the bytes, and on end of stream or any read failure disconnects, clears the client and
 * raises ClientDisconnected. Outgoing text goes out through the Send methods as colon-separated
 * ASCII strings holding a tag, an id and a value, framed the same way and written under
 * clientLock.
 */
namespace DownloadManager
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;

    using Microsoft.Win32.SafeHandles;

    public class GameCommunication
    {
        //Lie- but we need this to make sure the pipe is accessible to other apps
        private const uint SECURITY_DESCRIPTOR_REVISION = 1;

        /// <summary>
        /// Mirrors the Win32 SECURITY_ATTRIBUTES layout; ListenForGame marshals one into unmanaged
        /// memory and passes its address to CreateNamedPipe.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        //The code from this point and up will make the pipe accessible by other apps
        [StructLayout(LayoutKind.Sequential)]
        private struct SECURITY_DESCRIPTOR
        {
            public byte revision;
            public byte size;
            public short control;
            public IntPtr owner;
            public IntPtr group;
            public IntPtr sacl;
            public IntPtr dacl;
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateNamedPipe", SetLastError = true)]
        private static extern SafeFileHandle CreateNamedPipe(string pipeName, uint dwOpenMode,
           uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize,
           uint nDefaultTimeOut, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", EntryPoint = "ConnectNamedPipe", SetLastError = true)]
        private static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", EntryPoint = "DisconnectNamedPipe", SetLastError = true)]
        private static extern bool DisconnectNamedPipe(SafeFileHandle hHandle);

        [DllImport("advapi32.dll", EntryPoint = "InitializeSecurityDescriptor", SetLastError = true)]
        private static extern bool InitializeSecurityDescriptor(ref SECURITY_DESCRIPTOR sd, uint dwRevision);

        [DllImport("advapi32.dll", EntryPoint = "SetSecurityDescriptorDacl", SetLastError = true)]
        private static extern bool SetSecurityDescriptorDacl(ref SECURITY_DESCRIPTOR sd,
           bool daclPresent, IntPtr dacl, bool daclDefaulted);

        private static GameCommunication _instance;
        /// <summary>
        /// Used as the pipe's in and out buffer sizes and as the read chunk size, so a body longer
        /// than this arrives over several reads.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// The Win32 error ConnectNamedPipe reports when the client connected between pipe creation
        /// and the connect call; the listen loop treats it as success.
        /// </summary>
        private const int ERROR_PIPE_CONNECTED = 535;
        private const string PipeName = "\\\\.\\pipe\\LANLauncherPipe";

        public class GameClient
        {
            /// <summary>
            /// The stream wraps this same handle, so ReadFromPipe closes both together when the
            /// client goes.
            /// </summary>
            public SafeFileHandle handle;
            public FileStream stream;
        }

        public delegate void MessageRecievedHandler(byte[] message);
        public delegate void ClientDisconnectHandler();

        public static GameCommunication Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameCommunication();
                }
                return _instance;
            }
        }

        private MessageRecievedHandler messageRecievedHandler;
        public event MessageRecievedHandler MessageRecieved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.messageRecievedHandler = (MessageRecievedHandler)Delegate.Combine(this.messageRecievedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.messageRecievedHandler = (MessageRecievedHandler)Delegate.Remove(this.messageRecievedHandler, value);
            }
        }

        private ClientDisconnectHandler clientDisconnectedHandler;
        public event ClientDisconnectHandler ClientDisconnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.clientDisconnectedHandler = (ClientDisconnectHandler)Delegate.Combine(this.clientDisconnectedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.clientDisconnectedHandler = (ClientDisconnectHandler)Delegate.Remove(this.clientDisconnectedHandler, value);
            }
        }

        /// <summary>
        /// Set once a client has been stored and cleared when the reader tears the client down;
        /// WriteToGame checks it before WriteToPipe checks connectedClient under the lock.
        /// </summary>
        private bool isConnected;
        public bool Connected
        {
            get { return this.isConnected; }
        }

        /// <summary>
        /// Read only at the top of the listen loop, so Shutdown takes effect only once the current
        /// wait for a client has returned.
        /// </summary>
        private bool isRunning;

        private Thread listenThread;

        private GameClient connectedClient;
        /// <summary>
        /// Guards building, writing and tearing down connectedClient, so WriteToPipe sees either a
        /// fully built client or null.
        /// </summary>
        private readonly object clientLock = new object();

        public GameCommunication()
        {
            connectedClient = null;
            isConnected = false;
            // isRunning starts true, so the first Listen call enters its loop with no separate
            // start step.
            isRunning = true;
        }

        public void Listen()
        {
            isConnected = false;
            connectedClient = null;

            // Each call starts another listener thread; being a background thread, it won't keep
            // the process alive.
            listenThread = new Thread(ListenForGame);
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        public void Shutdown()
        {
            isRunning = false;
        }

        public void ListenForGame()
        {
            //This manual code allows for building a pipe and making it accessible to the current user's processes
            //without needing to run VS as an administrator the ENTIRE time.
            SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User;
            // The DACL has room for one entry, which gives the current user full control; the
            // descriptor is then serialized to binary form so it can be copied into unmanaged
            // memory.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, 1);
            dacl.AddAccess(AccessControlType.Allow, currentUser, (int)FileSystemRights.FullControl,
                InheritanceFlags.None, PropagationFlags.None);
            CommonSecurityDescriptor sd = new CommonSecurityDescriptor(false, false,
                ControlFlags.DiscretionaryAclPresent, currentUser, null, null, dacl);
            byte[] sdBytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(sdBytes, 0);

            // The descriptor and attributes are allocated once, shared by every pipe instance the
            // loop creates, and freed only after the loop ends.
            IntPtr ptrSd = Marshal.AllocCoTaskMem(sdBytes.Length);
            Marshal.Copy(sdBytes, 0, ptrSd, sdBytes.Length);
            SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES()
            {
                nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)),
                lpSecurityDescriptor = ptrSd,
                bInheritHandle = 1,
            };
            IntPtr ptrSa = Marshal.AllocCoTaskMem(Marshal.SizeOf(sa));
            Marshal.StructureToPtr(sa, ptrSa, false);
            //End manual code.

            while (isRunning)
            {
                // A fresh instance is created on each pass so that another client can connect
                // later; if creation fails, the loop simply tries again.
                SafeFileHandle handle = CreateNamedPipe(PipeName, 1073741827, 0, 255, BUFFER_SIZE, BUFFER_SIZE, 0, ptrSa);
                if (!handle.IsInvalid)
                {
                    int rval = ConnectNamedPipe(handle, IntPtr.Zero);
                    // Zero means the connect failed, unless the game connected before the call. A
                    // failed instance is closed and a fresh one is created on the next pass.
                    if (rval == 0 && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
                    {
                        handle.Close();
                    }
                    else
                    {
                        // The client is fully built inside clientLock, so a writer never finds one
                        // without its stream.
                        lock (clientLock)
                        {
                            connectedClient = new GameClient();
                            connectedClient.handle = handle;
                            // The last argument opens the stream for asynchronous I/O, and
                            // FileStream expects this to match how the handle was opened.
                            connectedClient.stream = new FileStream(handle, FileAccess.ReadWrite, BUFFER_SIZE, true);
                        }
                        isConnected = true;
                        // Reading runs on its own thread, so this loop can go straight back to
                        // creating the next instance.
                        Thread messageThread = new Thread(ReadFromPipe);
                        messageThread.IsBackground = true;
                        messageThread.Start();
                    }
                }
            }

            //Free the pointers, no point in holding onto resources that aren't needed anymore.
            Marshal.FreeCoTaskMem(ptrSd);
            Marshal.FreeCoTaskMem(ptrSa);
        }

        public void ReadFromPipe()
        {
            // One buffer is reused for the length prefix and for every body chunk.
            byte[] buffer = new byte[BUFFER_SIZE];

            while(true)
            {
                int bytes = 0;
                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        // The prefix is read as an Int32 with BitConverter, matching how
                        // WriteToPipe writes it.
                        int num_bytes = connectedClient.stream.Read(buffer, 0, 4);

                        if (num_bytes == 0)
                        {
                            //End of stream
                            break;
                        }

                        // num_bytes now holds the body length; a zero length leads to a zero-byte
                        // read that returns 0 and ends the connection through the exception, and a
                        // negative length makes Read throw, which also ends it.
                        num_bytes = BitConverter.ToInt32(buffer, 0);

                        //Read until we hit the number of bytes total, we have to check this otherwise
                        //We will cut off some messages due to the buffer.
                        do
                        {
                            // Each read asks for at most what remains; e.g. a 10000-byte body with
                            // a 4096 buffer asks for 4096, 4096, then 1808, though any single Read
                            // may return fewer.
                            int m = connectedClient.stream.Read(buffer, 0, Math.Min(num_bytes - bytes, BUFFER_SIZE));
                            if (m == 0)
                            {
                                //The game closed its end partway through the message.
                                throw new EndOfStreamException();
                            }
                            stream.Write(buffer, 0, m);
                            bytes += m;
                        } while (bytes < num_bytes);
                    }
                    catch
                    {
                        //Most likely the read connection is broken.
                        break;
                    }

                    if(bytes == 0)
                    {
                        //Exit the read loop, stream is done.
                        break;
                    }
                    else
                    {
                        //Send the result to the callback, if any exists.
                        if (messageRecievedHandler != null)
                            messageRecievedHandler(stream.ToArray());
                    }
                }
            }

            //Diconnect and close the handles.
            lock (this.clientLock)
            {
                // Teardown runs under clientLock, so a concurrent WriteToPipe either finishes
                // first or then finds connectedClient null.
                DisconnectNamedPipe(this.connectedClient.handle);
                connectedClient.stream.Close();
                connectedClient.handle.Close();
                connectedClient = null;
                isConnected = false;
            }

            //Tell anyone that the client disconnected.
            if (clientDisconnectedHandler != null)
                clientDisconnectedHandler();
        }

        /// <summary>
        /// Uses the same framing as the reader and flushes so the game gets the whole message at
        /// once. The message is dropped when the client has gone.
        /// </summary>
        public void WriteToPipe(byte[] message)
        {
            //Lock our lock, we should only ever have one connection to the game.
            lock (clientLock)
            {
                if (connectedClient == null)
                {
                    return;
                }

                // e.g. a 5-byte message goes out as the 4 bytes of BitConverter.GetBytes(5)
                // followed by the 5 body bytes.
                byte[] length = BitConverter.GetBytes(message.Length);
                connectedClient.stream.Write(length, 0, 4);
                connectedClient.stream.Write(message, 0, message.Length);
                connectedClient.stream.Flush();
            }
        }

        public void WriteToGame(string message)
        {
            if(Connected)
            {
                // ASCIIEncoding replaces any character outside 7-bit ASCII with a question mark.
                ASCIIEncoding encoder = new ASCIIEncoding();
                WriteToPipe(encoder.GetBytes(message));
            }
        }

        public void SendCompleteMessage(string dlcID)
        {
            // e.g. id 42 gives COMP:42: and the trailing colon keeps the three-field shape with an
            // empty value.
            string message = "COMP:" + dlcID + ":";

            WriteToGame(message);
        }

        public void SendProgressMessage(int progress, string dlcID)
        {
            // e.g. progress 75 for id 42 gives PROG:42:75.
            string message = "PROG:" + dlcID + ":" + progress.ToString();

            WriteToGame(message);
        }

        public void SendErrorMessage(string errorCode, string dlcID)
        {
            string message = "ERRO:" + dlcID + ":" + errorCode;

            WriteToGame(message);
        }

        public void SendAliveMessage()
        {
            // Messages about the launcher itself use the fixed id launcher in place of an item id.
            string message = "PING:launcher:";

            WriteToGame(message);
        }

        public void SendUACMessage()
        {
            string message = "UACE:launcher:";

            WriteToGame(message);
        }
    }
}
