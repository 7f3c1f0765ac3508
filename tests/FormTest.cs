/*
 * Base fixture that opens a form holding one SearchBar before each test and disposes it
 * afterwards. Tests reach the bar's private fields by reflection through Private and Field, and
 * call protected On... handlers through On to imitate input. WaitFor and Pump run the message loop
 * while events from worker threads arrive. Search and PickSite drive a whole search. Finished
 * waits for the recorded SearchFinished and checks that SearchStarted came before it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarneLia;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// A SearchBar on a shown form, beside a button that takes the focus away from it. Input
    /// goes through the controls' own On... methods, as the window system's events do.
    /// </summary>
    public abstract class FormTest
    {
        protected Form form;
        protected SearchBar bar;
        protected Button other;
        /// <summary>
        /// Set by the SearchFinished handler and cleared by Search and Finished, so each wait sees
        /// only the next search.
        /// </summary>
        private SearchFinishedEventArgs finished;
        /// <summary>
        /// True only if SearchStarted fired while no finish had been recorded yet.
        /// </summary>
        private bool started;

        [SetUp]
        public void OpenForm()
        {
            form = CreateForm();
            // Single throws unless CreateForm returns exactly one SearchBar directly on the form.
            bar = form.Controls.OfType<SearchBar>().Single();
            form.Show();
            // Lets the form handle its show and layout messages before the test starts.
            Pump(100);
            bar.SearchStarted += (s, e) => started = finished == null;
            bar.SearchFinished += (s, e) => finished = e;
        }

        protected virtual Form CreateForm()
        {
            Form plain = new Form();
            plain.Controls.Add(new SearchBar());
            // Placed at Top 150, below the bar, to receive the focus when a test leaves the search
            // box.
            plain.Controls.Add(other = new Button { Top = 150 });
            return plain;
        }

        [TearDown]
        public void CloseForm()
        {
            form.Dispose();
        }

        protected T Private<T>(string name)
        {
            return Field<T>(bar, name);
        }

        protected static T Field<T>(object owner, string name)
        {
            // Looks only at private instance fields declared on the runtime type. An unknown name
            // gives a null FieldInfo and so a NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected static void On(Control control, string method, EventArgs args)
        {
            // Finds the non-public method whose single parameter is exactly the runtime type of
            // args, for example OnKeyDown(KeyEventArgs). Exceptions from it arrive wrapped in
            // TargetInvocationException.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        protected static void Pump(int milliseconds)
        {
            // The condition never holds, so messages run for the whole time.
            WaitFor(() => false, milliseconds);
        }

        /// <summary>
        /// Runs the form's messages until the condition holds; false when the time runs out.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before the clock, so it still wins when it becomes true just
            // as time runs out. Each round sleeps 10 ms.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        protected SearchFinishedEventArgs Search(SearchBar.VideoHosts site, string query)
        {
            PickSite(site);
            TextBox text = Private<TextBox>("textSearch");
            text.Text = query;
            finished = null;
            // A Return key in the search box is what starts the search.
            On(text, "OnKeyDown", new KeyEventArgs(Keys.Return));
            return Finished();
        }

        protected SearchFinishedEventArgs Finished()
        {
            Assert.IsTrue(WaitFor(() => finished != null), "SearchFinished");
            Assert.IsTrue(started, "SearchStarted before SearchFinished");
            SearchFinishedEventArgs result = finished;
            finished = null;
            started = false;
            return result;
        }

        protected void PickSite(SearchBar.VideoHosts site)
        {
            // A mouse-up on the dropdown panel opens the host list.
            On(Private<Panel>("panelDropdown"), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            ListView list = Private<ListView>("listVideoHost");
            // The enum value is used as the item index, so the list's items must follow the
            // VideoHosts order.
            list.Items[(int)site].Selected = true;
            On(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        }
    }
}
