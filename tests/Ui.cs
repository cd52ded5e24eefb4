using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PelteTor.Tests
{
    /// <summary>
    /// Drives the program's forms from a test: calls their private members, pumps their messages
    /// until work on other threads is done, and answers the message boxes they show.
    /// </summary>
    internal static class Ui
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        static Ui()
        {
            // Mono's GDI+ now and then fails to finish a double-buffered paint when windows on
            // two threads paint at once; that glitch is passed over, any other error is thrown.
            Application.ThreadException += (sender, e) =>
            {
                if (!(e.Exception is ArgumentException) || !e.Exception.StackTrace.Contains("DoubleBuffer"))
                {
                    throw e.Exception;
                }
            };
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, Any).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Any).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Any).SetValue(target, value);
        }

        /// <summary>The convert dialog as the main window's Convert command makes it, shown
        /// modeless so that a test can drive it.</summary>
        public static ExportNSFOptions ConvertDialog(PelteTor main)
        {
            ExportNSFOptions dialog = (ExportNSFOptions)Call(main, "CreateConvertDialog");
            // Mono raises Load when the window's show message comes in, and the dialog's Load
            // handler selects its format; a test chooses one only after that.
            bool loaded = false;
            dialog.Load += (sender, e) => loaded = true;
            dialog.Show();
            PumpUntil(() => loaded);
            return dialog;
        }

        /// <summary>Pumps the UI thread's messages until done() holds; fails after 60 s.</summary>
        public static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The form did not finish its work.");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        public static void WaitForThread(object form, string field)
        {
            PumpUntil(() => { Thread t = Get<Thread>(form, field); return t == null || !t.IsAlive; });
        }
    }

    /// <summary>
    /// Watches for message boxes while it lives, records their texts and closes each with the
    /// given answer, as a user would click it.
    /// </summary>
    internal sealed class MessageBoxes : IDisposable
    {
        private readonly Thread watcher;
        private volatile bool stop;
        public readonly List<string> Texts = new List<string>();
        public DialogResult Answer = DialogResult.OK;

        public MessageBoxes()
        {
            watcher = new Thread(Watch);
            watcher.IsBackground = true;
            watcher.Start();
        }

        private void Watch()
        {
            HashSet<Form> answered = new HashSet<Form>();
            while (!stop)
            {
                Thread.Sleep(30);
                Form[] open;
                try
                {
                    open = new Form[Application.OpenForms.Count];
                    ((System.Collections.ICollection)Application.OpenForms).CopyTo(open, 0);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Form form in open)
                {
                    if (form == null || !form.GetType().Name.Contains("MessageBox") || !answered.Add(form))
                    {
                        continue;
                    }
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    lock (Texts)
                    {
                        Texts.Add(text == null ? form.Text : (string)text.GetValue(form));
                    }
                    Form box = form;
                    DialogResult answer = Answer;
                    box.BeginInvoke((MethodInvoker)delegate { box.DialogResult = answer; });
                }
            }
        }

        public string[] Seen
        {
            get { lock (Texts) { return Texts.ToArray(); } }
        }

        public void Dispose()
        {
            stop = true;
            watcher.Join();
        }
    }
}
