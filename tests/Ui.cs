using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Enterprise.Tests
{
    /// <summary>
    /// Drives the forms of Ordering (013) in this process, on one thread of their own and on the
    /// stand-ins' screen (Xvfb :99), signed on as the checkout's instance/registry has it. A test
    /// calls the forms' own handlers and queues the answers to the dialogs they open; each answer
    /// runs in the message loop of its dialog.
    /// </summary>
    static class Ui
    {
        static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        static readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> _answers = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        static Exception _answerError;

        static Ui()
        {
            Environment.SetEnvironmentVariable("DISPLAY", ":99");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Env.Root, "instance", "registry"));
            var thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => _answerError = _answerError ?? e.Exception;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => AnswerNext();
                timer.Start();
                foreach (var action in _work.GetConsumingEnumerable()) action();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Runs action on the forms' thread; every queued answer must have been used.</summary>
        public static void Run(Action action)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            _work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            if (!done.Wait(TimeSpan.FromMinutes(3))) throw new TimeoutException("the forms did not finish");
            error = error ?? _answerError;
            _answerError = null;
            if (error == null && _answers.Count > 0) error = new InvalidOperationException(_answers.Count + " dialog answers left unused");
            _answers.Clear();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Answers the next dialog of type T that shows.</summary>
        public static void Answer<T>(Action<T> answer) where T : Form
        {
            _answers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => answer((T)f)));
        }

        /// <summary>Answers the next message box with result; check gets its text.</summary>
        public static void AnswerMessage(DialogResult result, Action<string> check = null)
        {
            _answers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                check?.Invoke(Get<string>(f, "msgbox_text"));
                f.DialogResult = result;
            }));
        }

        /// <summary>Runs the first queued answer that fits the dialog on top.</summary>
        static void AnswerNext()
        {
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
            if (dialog == null || !_answers.Any(a => a.Key(dialog))) return;
            var next = _answers.First(a => a.Key(dialog));
            _answers.Remove(next);
            dialog.BeginInvoke(new Action(() =>
            {
                try { next.Value(dialog); }
                catch (Exception e) { _answerError = _answerError ?? e; dialog.Close(); }
            }));
        }

        /// <summary>
        /// Calls a form's own (private) method, such as a click handler; an event handler called
        /// with no arguments gets (null, EventArgs.Empty).
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            var candidates = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == method).ToList();
            var m = candidates.FirstOrDefault(x => x.GetParameters().Length == args.Length);
            if (m == null)
            {
                m = candidates.First(x => x.GetParameters().Length == 2);
                args = new object[] { null, EventArgs.Empty };
            }
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>A form's (private) field, such as one of its controls.</summary>
        public static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Types Enter in a text box through its form's KeyPress handler.</summary>
        public static void Enter(object form, string textbox, string text, string handler)
        {
            Get<TextBox>(form, textbox).Text = text;
            Call(form, handler, null, new KeyPressEventArgs('\r'));
        }

        /// <summary>Selects the row of a list view whose first column is text, and only it.</summary>
        public static void Select(object form, string listview, string text)
        {
            foreach (ListViewItem item in Get<ListView>(form, listview).Items)
                item.Selected = item.Text == text;
        }
    }
}
