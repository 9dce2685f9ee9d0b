using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Keystone.SessionIndicator
{
    /// <summary>
    /// Support channel of a session: one JSON object per UTF-8 line each way.
    /// In: {"type":"chat","text":…}, {"type":"mark","kind":"arrow"|"pulse"|…,"points":[[x,y],…]},
    /// {"type":"clear"}. Out: {"type":"chat","text":…}. Lines that do not parse are skipped.
    /// </summary>
    sealed class SessionSupport : IDisposable
    {
        private readonly Form owner;
        private readonly Stream channel;
        private readonly AnnotationOverlay overlay = new AnnotationOverlay();
        private readonly Form chat = new Form { Text = "Lanlevan support chat", Size = new Size(360, 420), ShowInTaskbar = true, StartPosition = FormStartPosition.CenterScreen };
        private readonly TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox input = new TextBox { Dock = DockStyle.Fill, AccessibleName = "Message to support" };
        private readonly object writeLock = new object();
        private bool disposed;

        public SessionSupport(Form owner, Stream channel)
        {
            this.owner = owner;
            this.channel = channel;
            var send = new Button { Text = "Send", Dock = DockStyle.Right, Width = 70 };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            bottom.Controls.Add(input); bottom.Controls.Add(send);
            chat.Controls.Add(log); chat.Controls.Add(bottom);
            chat.AcceptButton = send; chat.ActiveControl = input;
            send.Click += (_, __) => Send();
            // Closing only hides the chat; the session goes on.
            chat.FormClosing += (_, e) => { if (!disposed && e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; chat.Hide(); } };
            new Thread(Read) { IsBackground = true, Name = "Session support channel" }.Start();
        }

        public void ShowChat()
        {
            if (disposed) return;
            if (!chat.Visible) chat.Show();
            chat.Activate();
        }

        /// <summary>Decodes one channel line; null when it is not a JSON object with a type.</summary>
        internal static Dictionary<string, object> Parse(string line)
        {
            try
            {
                var message = new JavaScriptSerializer().DeserializeObject(line) as Dictionary<string, object>;
                return message != null && message.ContainsKey("type") ? message : null;
            }
            catch (ArgumentException) { return null; }
            catch (InvalidOperationException) { return null; }
        }

        private void Read()
        {
            try
            {
                using (var reader = new StreamReader(channel, new UTF8Encoding(false), false, 4096, true))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var message = Parse(line);
                        if (message != null) owner.BeginInvoke(new Action(() => Handle(message)));
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            // The controller went away: its marks go with it.
            try { owner.BeginInvoke(new Action(() => { if (!disposed) overlay.ClearMarks(); })); }
            catch (InvalidOperationException) { }
        }

        private void Handle(Dictionary<string, object> message)
        {
            if (disposed) return;
            object value;
            switch (message["type"] as string)
            {
                case "mark":
                    message.TryGetValue("points", out value);
                    overlay.Add(message.TryGetValue("kind", out var kind) ? kind as string : null, value);
                    break;
                case "clear":
                    overlay.ClearMarks();
                    break;
                case "chat":
                    if (message.TryGetValue("text", out value) && value is string text)
                    {
                        Append("Support", text);
                        ShowChat();
                    }
                    break;
            }
        }

        private void Send()
        {
            var text = input.Text.Trim();
            if (text.Length == 0) return;
            var line = new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "type", "chat" }, { "text", text } }) + "\n";
            var bytes = Encoding.UTF8.GetBytes(line);
            try
            {
                lock (writeLock) { channel.Write(bytes, 0, bytes.Length); channel.Flush(); }
                Append("You", text);
                input.Clear();
            }
            catch (IOException) { Append("", "The message couldn’t be sent."); }
            catch (ObjectDisposedException) { Append("", "The support session has ended."); }
        }

        private void Append(string from, string text)
        {
            log.AppendText((from.Length > 0 ? from + ": " : "") + text + Environment.NewLine);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            // Closing the stream ends the reader thread.
            channel.Dispose();
            overlay.Dispose();
            chat.Dispose();
        }
    }
}
