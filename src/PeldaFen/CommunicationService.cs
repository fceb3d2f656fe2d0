/*
 * Receives a newline-delimited ASCII text stream over TCP on a background thread and turns each
 * line into single-letter commands that update shared Engine state on the Unity main thread.
 * ReceiverSession owns the socket and its worker thread and publishes complete lines through an
 * observable moved onto the main thread. StartCommunication subscribes to that observable, splits
 * each line into command chunks and dispatches them to the static handlers. The handlers only
 * write values and flags into Engine, and the connection state is reported through
 * SetConnectedFlag and HandleDisconnectNotify.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using UnityEngine;

namespace PeldaFen
{
    public class CommunicationService : MonoBehaviour
    {
        /// <summary>
        /// Each value is the ASCII code of its command letter ('B' is 66, 'T' is 84), so a received
        /// char can be cast straight to CommandType.
        /// </summary>
        private enum CommandType
        {
            Blendshape = 66,
            Led = 76,
            SetModel = 77,
            Pan = 80,
            Quit = 81,
            Roll = 82,
            SetSkin = 83,
            Tilt = 84,
        }

        /// <summary>
        /// Starts its worker thread in the constructor, so the connection begins as soon as the
        /// session is created; Messages emits each complete line without its trailing '\n'.
        /// </summary>
        private sealed class ReceiverSession
        {
            public UniRx.IObservable<string> Messages { get; private set; }

            public ReceiverSession(string host, int port)
            {
                var messageSubject = new Subject<string>();
                Thread workerThread = new Thread(() =>
                {
                    Debug.LogFormat("Starting Communicator on new thread: [{0}]", Thread.CurrentThread.ManagedThreadId);
                    TcpClient client;
                    try
                    {
                        client = new TcpClient(host, port);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        messageSubject.OnError(e);
                        Engine.Instance.HandleDisconnectNotify();
                        return;
                    }
                    using (client)
                    {
                        bool failed = false;
                        NetworkStream stream = client.GetStream();
                        var buffer = new StringBuilder();
                        // Only reached once the TcpClient constructor has connected; a failed
                        // connect reports the error and the disconnect in the catch above instead.
                        Engine.Instance.SetConnectedFlag();
                        while (client.Connected && !failed)
                        {
                            string lastMessage = null;
                            try
                            {
                                var bytes = new byte[client.ReceiveBufferSize];
                                // Blocks until data arrives; a count of zero appends nothing to
                                // the buffer.
                                int count = stream.Read(bytes, 0, client.ReceiveBufferSize);
                                // One zero byte is written back after every read, whatever the
                                // count.
                                stream.WriteByte(0);
                                buffer.Append(Encoding.ASCII.GetString(bytes, 0, count));
                                if (buffer.Length > 0)
                                {
                                    // Example: the buffer "T10\nP5" splits into ["T10", "P5"], so
                                    // "T10" is emitted and "P5" is kept as the start of the next
                                    // buffer. Text ending in '\n' leaves an empty last element,
                                    // which resets the buffer.
                                    string[] lines = buffer.ToString().Split('\n');
                                    foreach (string line in lines.Take(lines.Length - 1))
                                    {
                                        lastMessage = line;
                                        messageSubject.OnNext(line);
                                    }
                                    buffer = new StringBuilder(lines.Last());
                                }
                            }
                            catch (Exception e)
                            {
                                // The quit hook aborts the thread, and the abort can arrive
                                // wrapped. Returning here skips OnError and the
                                // HandleDisconnectNotify call below.
                                if (e is ThreadAbortException || e.InnerException is ThreadAbortException)
                                {
                                    Debug.Log("shutting down the communication thread");
                                    return;
                                }
                                Debug.LogError(e);
                                messageSubject.OnError(e);
                                if (lastMessage != null)
                                {
                                    Debug.Log(lastMessage);
                                }
                                failed = true;
                            }
                        }
                        // OnCompleted is sent only when the loop ended because the client reported
                        // disconnected, since a failure has already sent OnError.
                        if (!failed)
                        {
                            messageSubject.OnCompleted();
                        }
                    }
                    // Runs after the client is disposed, on both the normal and the failed path.
                    Engine.Instance.HandleDisconnectNotify();
                });
                workerThread.Start();
                Observable.OnceApplicationQuit().Subscribe(_ => workerThread.Abort());
                // ObserveOnMainThread makes the subscriber in StartCommunication, and so every
                // handler, run on Unity's main thread.
                Messages = messageSubject.AsObservable().ObserveOnMainThread();
            }
        }

        /// <summary>
        /// Each call opens a new session to the given host on the fixed port 8082.
        /// </summary>
        public void StartCommunication(string host)
        {
            Dictionary<CommandType, Action<string>> handlers = new Dictionary<CommandType, Action<string>>()
            {
                { CommandType.Led, HandleLed },
                { CommandType.Blendshape, HandleBlendshape },
                { CommandType.Tilt, HandleTilt },
                { CommandType.Pan, HandlePan },
                { CommandType.Roll, HandleRoll },
                { CommandType.SetSkin, HandleSetSkin },
                { CommandType.SetModel, HandleSetModel },
                { CommandType.Quit, HandleQuit },
            };
            print("Starting communication on ip: " + host);
            // 'S' and 'M' carry names that may contain command letters, so their chunk runs to the
            // next '?' rather than to the next command letter.
            const string nameCommands = "SM";
            char[] terminators = new char[] { 'B', 'L', 'M', 'P', 'Q', 'R', 'T', 'S' };
            var session = new ReceiverSession(host, 8082);
            Helpers.WhereNot(session.Messages.TakeUntilDestroy(this), string.IsNullOrEmpty)
            .Subscribe(message =>
            {
                int index = 0;
                while (index < message.Length)
                {
                    char command = message[index];
                    // Example: for "T10P-5", 'T' finds 'P' at 3, so the chunk is "T10", then "P-5"
                    // runs to the end. Chunks keep their command letter, which is why the handlers
                    // call Substring(1). For "Sskin?T5" the chunk is "Sskin", and the '?' then
                    // becomes a chunk of its own.
                    int end = nameCommands.Contains(command) ? message.IndexOf('?', index + 1) : message.IndexOfAny(terminators, index + 1);
                    string argument;
                    if (end == -1)
                    {
                        end = message.Length;
                        argument = message.Substring(index);
                    }
                    else
                    {
                        argument = message.Substring(index, end - index);
                    }
                    index = end;
                    CommandType commandType = (CommandType)command;
                    // Chars with no handler, such as '?' or a leading digit, are skipped along
                    // with their chunk.
                    if (handlers.ContainsKey(commandType))
                    {
                        handlers[commandType](argument);
                    }
                }
            }, Debug.LogError);
        }

        /// <summary>
        /// Expects "B&lt;index&gt;,&lt;value&gt;": "B3,50" sets BlendShapeChanges[3] to 50.
        /// Malformed numbers make int.Parse throw.
        /// </summary>
        private static void HandleBlendshape(string message)
        {
            var parts = message.Substring(1).Split(',').Select(int.Parse).ToArray();
            int indexOfBlendshape = parts[0];
            int value = parts[1];
            Engine.Instance.BlendShapeChanges[indexOfBlendshape] = value;
        }

        /// <summary>
        /// Expects "L&lt;index&gt;,&lt;r&gt;,&lt;g&gt;,&lt;b&gt;" with every part in 0 to 255,
        /// because each is parsed as a byte; the alpha is always 255.
        /// </summary>
        private static void HandleLed(string message)
        {
            //LIME
            //Change the leds given parameters
            var parts = message.Substring(1).Split(',').Select(byte.Parse).ToArray();
            var ledIndex = parts[0];
            var red = parts[1];
            var green = parts[2];
            var blue = parts[3];
            Engine.Instance.LedsChanges[ledIndex] = new Color32(red, green, blue, 255);
        }

        private static void HandleQuit(string message)
        {
            //END
            Debug.Log("Received message to quit from input : " + message);
            Application.Quit();
        }

        private static void HandleTilt(string message)
        {
            //ORANGE
            //Tilt the engine’s 'head' either left or right
            Engine.Instance.Tilt = int.Parse(message.Substring(1));
            // The flag tells Engine that the pose values changed.
            Engine.Instance.PositionChanged = true;
        }

        /// <summary>
        /// The parsed value is negated, so "P30" sets Pan to -30.
        /// </summary>
        private static void HandlePan(string message)
        {
            //ORANGE
            Engine.Instance.Pan = -int.Parse(message.Substring(1));
            Engine.Instance.PositionChanged = true;
        }

        private static void HandleRoll(string message)
        {
            //ORANGE
            Engine.Instance.Roll = int.Parse(message.Substring(1));
            Engine.Instance.PositionChanged = true;
        }

        private static void HandleSetSkin(string message)
        {
            //GREEN
            //Update a skin
            Debug.Log("Received an updateSkin message : " + message);
            // Any trailing '?' characters are removed from the name.
            Engine.ChangeTextureName = message.Substring(1).TrimEnd('?');
        }

        /// <summary>
        /// The same trimmed name is written to both ChangeShapeName and ChangeMask.
        /// </summary>
        private static void HandleSetModel(string message)
        {
            //PURPLE
            //Receive a maskshape change, which updates the model
            Engine.ChangeShapeName = Engine.ChangeMask = message.Substring(1).TrimEnd('?');
        }
    }
}
