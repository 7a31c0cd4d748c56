using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// Answers the modal forms an action shows, as a user would: a timer, started before the action,
    /// hands each step the topmost shown form once it differs from the form the last step handled
    /// (so a dialog opened from a form, then that form again). A step must not open a nested modal
    /// form directly (Mono does not re-fire a timer while its Tick runs): use BeginInvoke for that.
    /// Disposing stops the timer and throws when a step failed, a step was left unused or time ran
    /// out; on a failure or a timeout every open form is closed, so the action ends instead of hanging.
    /// </summary>
    internal sealed class FormDriver : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly Queue<Action<Form>> _steps;
        private readonly DateTime _started = DateTime.UtcNow;
        private Form _lastHandled;
        private Exception _failure;

        private FormDriver(Action<Form>[] steps)
        {
            _steps = new Queue<Action<Form>>(steps);
            _timer.Tick += OnTick;
            _timer.Start();
        }

        public static FormDriver Answer(params Action<Form>[] steps)
        {
            return new FormDriver(steps);
        }

        /// <summary>
        /// The control of the given name anywhere in the form.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return parent.Controls.Find(name, true).OfType<T>().FirstOrDefault() ?? throw new InvalidOperationException($"No {typeof(T).Name} '{name}' in '{parent.Name}'");
        }

        public static void Click(Control parent, string button_name)
        {
            Find<Button>(parent, button_name).PerformClick();
        }

        private void OnTick(object sender, EventArgs e)
        {
            var shown = Application.OpenForms.Cast<Form>().Where(form => form.Visible && !form.IsDisposed).ToList();
            try
            {
                if (_failure == null && DateTime.UtcNow - _started > Timeout)
                    throw new TimeoutException($"Timed out with {_steps.Count} step(s) left; open forms: {string.Join(", ", shown.Select(form => "'" + form.Text + "'"))}");
                var top = shown.LastOrDefault();
                if (_failure != null)
                    CloseAll(shown);
                else if (top != null && top != _lastHandled && _steps.Count > 0)
                {
                    _lastHandled = top;
                    _steps.Dequeue()(top);
                }
            }
            catch (Exception ex)
            {
                _failure = ex;
                CloseAll(shown);
            }
        }

        private static void CloseAll(List<Form> forms)
        {
            foreach (var form in Enumerable.Reverse(forms))
                form.DialogResult = DialogResult.Cancel;
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
            if (_failure != null)
                throw new InvalidOperationException("A form step failed: " + _failure.Message, _failure);
            if (_steps.Count > 0)
                throw new InvalidOperationException($"{_steps.Count} form step(s) were not used");
        }
    }
}
