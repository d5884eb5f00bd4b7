/*
 * Tests small helpers. A timeout manager must report and throw only once its wait has passed. The
 * shortcut filter must run defined keys, ignore undefined ones and show an error box when an
 * action throws. A two-way hashtable must find pairs by key and by value until they are removed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RensaZa.Collections;
using Xunit;

namespace CardProduction.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void TimeoutManagerTimesOutAfterItsTimeoutAndThenThrowsNamingTheWait()
        {
            var manager = new TimeoutManager("file copy", TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(10), Common.Logger.Instance);
            Assert.False(manager.IsTimeout);
            // This call comes before the 200 ms have passed, so it must not throw.
            manager.EnsureNoTimeout();

            // Sleeping 300 ms leaves a margin past the 200 ms timeout.
            Thread.Sleep(300);

            Assert.True(manager.IsTimeout);
            var ex = Assert.Throws<TimeoutException>(() => manager.EnsureNoTimeout());
            Assert.Contains("file copy", ex.Message);
        }

        private static bool KeyUp(Keys key)
        {
            // Builds a key-up message with the key code in WParam and no window handle, which is
            // the form the filter receives from the message loop.
            var m = Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)key, IntPtr.Zero);
            return ShortcutsManager.Instance.PreFilterMessage(ref m);
        }

        [Fact]
        public void ShortcutsManagerRunsDefinedKeysAndReportsFailingActions()
        {
            // On the UI thread: Mono posts to the thread that made the first window, the error box here.
            TestApp.Run(() =>
            {
                Keys pressed = Keys.None;
                ShortcutsManager.Instance.AddKeyDefinition(Keys.F21, key => { pressed = key; return true; });
                ShortcutsManager.Instance.AddKeyDefinition(Keys.F22, key => throw new InvalidOperationException("action broke"));

                // A defined key returns true and runs its action; F23 has no definition, so it is
                // not handled and returns false.
                Assert.True(KeyUp(Keys.F21));
                Assert.Equal(Keys.F21, pressed);
                Assert.False(KeyUp(Keys.F23));

                using (var dialogs = new DialogWatcher())
                {
                    // An action that throws makes the filter return false, and the exception
                    // message appears in an error box.
                    Assert.False(KeyUp(Keys.F22));
                    Assert.Contains(dialogs.Texts, t => t.Contains("action broke"));
                }
            });
        }

        [Fact]
        public void BidirHashtableFindsPairsBothWaysUntilRemoved()
        {
            var table = new BidirHashtable();
            table.Add("name", 42);

            Assert.Equal(42, table["name"]);
            // The same pair is found by key and by value.
            Assert.Equal("name", table.ReverseLookup(42));

            table.Remove("name");
            Assert.False(table.Contains("name"));
            // Removing the key also drops the reverse entry.
            Assert.Null(table.ReverseLookup(42));

            // A key no longer in the table is removed as nothing.
            table.Remove("name");
            // Removing a key that is already gone does not throw and leaves the count at 0.
            Assert.Equal(0, table.Count);
        }
    }
}
