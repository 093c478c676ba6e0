/*
 * Drives the library's select, simple select, multiple select, delete and setting pages through
 * touch input, then checks what each page raised and what its view model holds afterwards. Each
 * test builds a small view model subclass whose protected On... overrides record their arguments.
 * TestTree.Bind ties the page's named properties to that view model, and each page event is
 * forwarded to the view model command of the same name, so a test can compare what the page raised
 * with what the command delivered. TestTree.Show puts a page on screen; Tap and TouchScreen send
 * input. Phone.DoEvents runs queued work before the multiple-select and delete assertions.
 * Page-state tests save one view model's state and restore it into a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using BRARIBEX.Common.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// The library's select, delete and setting pages as a caller uses them: a view model subclass,
    /// the page on a phone page with its properties bound to the view model and each page event
    /// handed to the view model's command of the same name, then taps through the touch screen.
    /// </summary>
    [Collection("Device")]
    public class SelectDeletePagesTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so Launch runs before each one. The Device
        /// collection keeps these tests from running in parallel with other tests in that
        /// collection.
        /// </summary>
        public SelectDeletePagesTests()
        {
            TestTree.Launch();
        }

        // ---- SelectPage ----

        private class SelectModel : SelectPageViewModel
        {
            /// <summary>
            /// Indexes received by OnSelected. They are compared with the indexes the page raised,
            /// so a test can tell whether the event reached the view model.
            /// </summary>
            public readonly List<int> Selections = new List<int>();
            /// <summary>
            /// Indexes received by OnIconSelected, kept apart from Selections so a test can check
            /// that an icon tap is not counted as a row selection.
            /// </summary>
            public readonly List<int> IconSelections = new List<int>();
            /// <summary>
            /// Static so tests can assert that the shown image's Source is this exact instance.
            /// </summary>
            public static readonly BitmapImage Bell = new BitmapImage(new Uri("/Images/Bell.png", UriKind.Relative));

            public SelectModel(int count)
            {
                AppName = "Ringtones";
                Title = "Pick one";
                // Only index 2 gets sub text and an icon. With count 4, rows 0, 1 and 3 show just
                // "Tone n", which is what the first test's row checks expect.
                Items = Enumerable.Range(0, count).Select(i => i == 2 ? new SelectPageItemContext("Tone 2", "Default", Bell) : new SelectPageItemContext("Tone " + i)).ToList();
            }

            public void Refill(int count)
            {
                // Replaces the whole Items list with differently named rows. Used to check that
                // swapping items resets the selection.
                Items = Enumerable.Range(0, count).Select(i => new SelectPageItemContext("Alarm " + i)).ToList();
            }

            protected override void OnSelected(SelectEventArgs arg)
            {
                Selections.Add(arg.SelectedIndex);
            }

            protected override void OnIconSelected(SelectEventArgs arg)
            {
                IconSelections.Add(arg.SelectedIndex);
            }
        }

        /// <summary>
        /// The two lists record each event before the command runs, so a test sees what the page
        /// raised even if the view model does something else with it.
        /// </summary>
        private static SelectPage BindSelectPage(SelectModel model, List<int> raised, List<int> iconRaised)
        {
            SelectPage page = new SelectPage();
            TestTree.Bind(page, model, "AppName", "Title", "Items", "SelectedIndex");
            // Adds the index to the list first, then executes the command with the same event args
            // the page raised.
            page.Selected += (s, e) => { raised.Add(e.SelectedIndex); model.Selected.Execute(e); };
            page.IconSelected += (s, e) => { iconRaised.Add(e.SelectedIndex); model.IconSelected.Execute(e); };
            return page;
        }

        [Fact]
        public void SelectPageTappingARowRaisesSelectedAndTheViewModelFollows()
        {
            SelectModel model = new SelectModel(4);
            List<int> raised = new List<int>(), iconRaised = new List<int>();
            SelectPage page = BindSelectPage(model, raised, iconRaised);
            TestTree.Show(page);
            // Each row shows its text, and its sub text and icon where it has them.
            Assert.Equal(new[] { "Tone 1" }, TestTree.ShownTexts(Rows(page)[1]));
            // Checks that no image under row 1 is visible, because row 1 was built without an
            // icon.
            Assert.DoesNotContain(TestTree.Find<Image>(Rows(page)[1]), TestTree.IsShown);
            Assert.Equal(new[] { "Tone 2", "Default" }, TestTree.ShownTexts(Rows(page)[2]));
            // Single with IsShown also asserts that row 2 has exactly one visible image.
            Assert.Same(SelectModel.Bell, TestTree.Find<Image>(Rows(page)[2]).Single(TestTree.IsShown).Source);

            // Tapping row 2 should produce one Selected event carrying 2. The model, its
            // OnSelected override and the inner list all end at index 2, and IconSelected is not
            // raised.
            TestTree.Tap(Rows(page)[2]);

            Assert.Equal(new[] { 2 }, raised);
            Assert.Equal(2, model.SelectedIndex);
            Assert.Equal(new[] { 2 }, model.Selections);
            Assert.Empty(iconRaised);
            Assert.Equal(2, List(page).SelectedIndex);
        }

        [Fact]
        public void SelectPageWithoutViewModelTakesTheTapAndIsClearedInCode()
        {
            // No binding here. Items is set directly, so the page must handle the tap itself.
            SelectPage page = new SelectPage { Items = new[] { new SelectPageItemContext("Tone 0"), new SelectPageItemContext("Tone 1") } };
            TestTree.Show(page);

            TestTree.Tap(Rows(page)[1]);
            Assert.Equal(1, page.SelectedIndex);

            // A selection set from code must clear the inner list's highlight too, not just the
            // page property.
            page.SelectedIndex = -1;
            Assert.Equal(-1, List(page).SelectedIndex);
        }

        [Fact]
        public void SelectPageTappingARowIconRaisesIconSelected()
        {
            SelectModel model = new SelectModel(4);
            List<int> raised = new List<int>(), iconRaised = new List<int>();
            SelectPage page = BindSelectPage(model, raised, iconRaised);
            TestTree.Show(page);

            // The row's only Border is the icon target. Row 3 has no bell image, yet tapping it
            // still raises IconSelected with index 3.
            TestTree.Tap(TestTree.Find<Border>(Rows(page)[3]).Single());

            Assert.Equal(new[] { 3 }, iconRaised);
            Assert.Equal(new[] { 3 }, model.IconSelections);
            // The icon tap still moves the model's SelectedIndex to 3, even though Selected is not
            // raised.
            Assert.Equal(3, model.SelectedIndex);
            // The icon's tap is no selection of the row by the user.
            Assert.Empty(raised);
            Assert.Empty(model.Selections);
        }

        [Fact]
        public void SelectPageIconPressThatDriftsTwentyPixelsIsNoTap()
        {
            SelectModel model = new SelectModel(4);
            List<int> raised = new List<int>(), iconRaised = new List<int>();
            SelectPage page = BindSelectPage(model, raised, iconRaised);
            TestTree.Show(page);
            // The middle of row 1's icon Border, used as the press point.
            Point icon = Middle(TestTree.Find<Border>(Rows(page)[1]).Single());

            TouchScreen.Press(icon);
            // A drift of 19 pixels still counts as a tap, so release raises IconSelected once,
            // with index 1.
            TouchScreen.Move(new Point(icon.X, icon.Y + 19));
            TouchScreen.Release();
            Assert.Equal(new[] { 1 }, iconRaised);

            TouchScreen.Press(icon);
            // A drift of 20 pixels cancels the tap. Moving back onto the start point before
            // release does not restore it, so iconRaised stays at the single earlier entry.
            TouchScreen.Move(new Point(icon.X, icon.Y + 20));
            TouchScreen.Move(icon);
            TouchScreen.Release();
            Assert.Equal(new[] { 1 }, iconRaised);
            // Neither press raised Selected, including the one that was cancelled.
            Assert.Empty(raised);
        }

        [Fact]
        public void SelectPageNewItemsClearTheSelectionRaisingNothing()
        {
            SelectModel model = new SelectModel(4);
            List<int> raised = new List<int>(), iconRaised = new List<int>();
            SelectPage page = BindSelectPage(model, raised, iconRaised);
            TestTree.Show(page);
            TestTree.Tap(Rows(page)[1]);

            // New items arrive while row 1 is selected. Both the model and the list drop to -1,
            // only the 3 new rows are shown, and raised still holds just the earlier tap.
            model.Refill(3);

            Assert.Equal(-1, model.SelectedIndex);
            Assert.Equal(-1, List(page).SelectedIndex);
            Assert.Equal(3, Rows(page).Count);
            Assert.Equal(new[] { 1 }, raised);
        }

        // ---- SimpleSelectPage ----

        private class SimpleSelectModel : SimpleSelectPageViewModel
        {
            public readonly List<int> Selections = new List<int>();

            /// <summary>
            /// Plain strings are the items here, with no sub text or icon.
            /// </summary>
            public SimpleSelectModel(params string[] items)
            {
                AppName = "Clock";
                Title = "Snooze";
                Items = items;
            }

            /// <summary>
            /// Sets the selection from code, unlike a user's tap, so a test can check that this
            /// raises no event.
            /// </summary>
            public void Choose(int index)
            {
                SelectedIndex = index;
            }

            protected override void OnSelected(SimpleSelectEventArgs arg)
            {
                Selections.Add(arg.SelectedIndex);
            }
        }

        private static SimpleSelectPage BindSimpleSelectPage(SimpleSelectModel model, List<int> raised)
        {
            SimpleSelectPage page = new SimpleSelectPage();
            TestTree.Bind(page, model, "AppName", "Title", "Items", "SelectedIndex");
            page.Selected += (s, e) => { raised.Add(e.SelectedIndex); model.Selected.Execute(e); };
            return page;
        }

        [Fact]
        public void SimpleSelectPageTappingAStringRaisesSelected()
        {
            SimpleSelectModel model = new SimpleSelectModel("5 minutes", "10 minutes", "15 minutes");
            List<int> raised = new List<int>();
            SimpleSelectPage page = BindSimpleSelectPage(model, raised);
            TestTree.Show(page);

            // Taps the TextBlock showing the string. Single also asserts that the text appears
            // exactly once.
            TestTree.Tap(Texts(page).Single(t => t.Text == "10 minutes"));

            Assert.Equal(new[] { 1 }, raised);
            Assert.Equal(1, model.SelectedIndex);
            Assert.Equal(new[] { 1 }, model.Selections);
        }

        [Fact]
        public void SimpleSelectPageSelectionSetInCodeRaisesNothing()
        {
            SimpleSelectModel model = new SimpleSelectModel("5 minutes", "10 minutes", "15 minutes");
            List<int> raised = new List<int>();
            SimpleSelectPage page = BindSimpleSelectPage(model, raised);
            TestTree.Show(page);

            // The code-side change reaches the inner list through the binding, but neither the
            // page event nor OnSelected fires.
            model.Choose(2);

            Assert.Equal(2, List(page).SelectedIndex);
            Assert.Empty(raised);
            Assert.Empty(model.Selections);

            // The page keeps following its view model after the user's tap.
            TestTree.Tap(Texts(page).Single(t => t.Text == "5 minutes"));
            // The tap selected index 0. Setting -1 from the model afterwards must still clear the
            // inner list.
            model.Choose(-1);
            Assert.Equal(-1, List(page).SelectedIndex);
        }

        [Fact]
        public void SimpleSelectPageWithoutViewModelTakesTheTapAndIsClearedInCode()
        {
            SimpleSelectPage page = new SimpleSelectPage { Items = new[] { "5 minutes", "10 minutes", "15 minutes" } };
            List<int> raised = new List<int>();
            // With no view model, this handler is the only listener for the event.
            page.Selected += (s, e) => raised.Add(e.SelectedIndex);
            TestTree.Show(page);

            TestTree.Tap(Texts(page).Single(t => t.Text == "10 minutes"));
            Assert.Equal(new[] { 1 }, raised);
            Assert.Equal(1, page.SelectedIndex);

            page.SelectedIndex = -1;
            Assert.Equal(-1, List(page).SelectedIndex);
            // Clearing from code adds nothing to raised; the list still holds only the tap's 1.
            Assert.Equal(new[] { 1 }, raised);
        }

        // ---- SimpleMultipleSelectPage ----

        private class MultipleSelectModel : SimpleMultipleSelectPageViewModel
        {
            /// <summary>
            /// Each change is stored as an array so the whole sequence can be compared element by
            /// element with the page's raised list.
            /// </summary>
            public readonly List<int[]> Changes = new List<int[]>();

            public MultipleSelectModel(params SimpleMultipleSelectPageItemContext[] items)
            {
                AppName = "Alarm";
                Title = "Repeat on";
                Items = items;
            }

            protected override void OnSelectionChanged(ICollection<int> selectedIndex)
            {
                Changes.Add(selectedIndex.ToArray());
            }
        }

        [Fact]
        public void SimpleMultipleSelectPageTickingAndUntickingRaisesSelectionChanged()
        {
            // The second argument ticks Tuesday from the start, so the initial selection is {1}.
            MultipleSelectModel model = new MultipleSelectModel(
                new SimpleMultipleSelectPageItemContext("Monday"),
                new SimpleMultipleSelectPageItemContext("Tuesday", true),
                new SimpleMultipleSelectPageItemContext("Wednesday"));
            List<int[]> raised = new List<int[]>();
            SimpleMultipleSelectPage page = new SimpleMultipleSelectPage();
            TestTree.Bind(page, model, "AppName", "Title", "Items", "SelectedIndex");
            // The indexes are copied with ToArray at the moment the event is raised, before the
            // command runs.
            page.SelectionChanged += (s, e) => { raised.Add(e.SelectedIndex.ToArray()); model.SelectionChanged.Execute(e); };
            TestTree.Show(page);

            List<CheckBox> boxes = TestTree.Find<CheckBox>(page);
            Assert.Equal(new[] { "Monday", "Tuesday", "Wednesday" }, boxes.Select(b => TestTree.ShownTexts(b).Single()));
            // IsChecked is a nullable bool, hence the bool? array. Only Tuesday starts ticked.
            Assert.Equal(new bool?[] { false, true, false }, boxes.Select(b => b.IsChecked));
            // Ticking Wednesday makes {1, 2}. Unticking Tuesday next leaves {2}. Each step is
            // checked after DoEvents lets the change be reported.
            TestTree.Tap(boxes[2]);
            Phone.DoEvents();
            TestTree.Tap(boxes[1]);
            Phone.DoEvents();

            Assert.Equal(new[] { new[] { 1, 2 }, new[] { 2 } }, raised);
            // The view model must see the same two snapshots, in the same order, as the page
            // raised.
            Assert.Equal(raised, model.Changes);
            Assert.Equal(new[] { 2 }, model.SelectedIndex);
        }

        [Fact]
        public void SimpleMultipleSelectPageTickUndoneBeforeItIsReportedRaisesNothing()
        {
            MultipleSelectModel model = new MultipleSelectModel(
                new SimpleMultipleSelectPageItemContext("Monday", true),
                new SimpleMultipleSelectPageItemContext("Tuesday"));
            List<int[]> raised = new List<int[]>();
            SimpleMultipleSelectPage page = new SimpleMultipleSelectPage();
            // Only Items and SelectedIndex are bound, since this test reads no header text.
            TestTree.Bind(page, model, "Items", "SelectedIndex");
            page.SelectionChanged += (s, e) => { raised.Add(e.SelectedIndex.ToArray()); model.SelectionChanged.Execute(e); };
            TestTree.Show(page);
            CheckBox tuesday = TestTree.Find<CheckBox>(page)[1];

            // Tick and untick happen before any DoEvents, so there is no net change to report.
            // Nothing is raised and the selection stays {0}.
            TestTree.Tap(tuesday);
            TestTree.Tap(tuesday);
            Phone.DoEvents();

            Assert.Empty(raised);
            Assert.Equal(new[] { 0 }, model.SelectedIndex);
        }

        [Fact]
        public void SimpleMultipleSelectPageRestoredEmptySelectionClearsTheStoredTicks()
        {
            MultipleSelectModel model = new MultipleSelectModel(
                new SimpleMultipleSelectPageItemContext("Monday"),
                new SimpleMultipleSelectPageItemContext("Tuesday", true));
            SimpleMultipleSelectPage page = new SimpleMultipleSelectPage();
            TestTree.Bind(page, model, "Items", "SelectedIndex");
            page.SelectionChanged += (s, e) => model.SelectionChanged.Execute(e);
            TestTree.Show(page);
            // Unticking Tuesday, the only ticked day, leaves an empty selection, and that empty
            // selection is what gets saved.
            TestTree.Tap(TestTree.Find<CheckBox>(page)[1]);
            Phone.DoEvents();
            Assert.Empty(model.SelectedIndex);
            model.SavePageState();

            // The caller loads the stored days (Tuesday ticked), then restores what the user left.
            MultipleSelectModel second = new MultipleSelectModel(
                new SimpleMultipleSelectPageItemContext("Monday"),
                new SimpleMultipleSelectPageItemContext("Tuesday", true));
            // The new model is built with Tuesday ticked, as the caller loads it. The restored
            // empty selection must win over that initial tick.
            Assert.True(second.RestorePageState());
            List<int[]> raised = new List<int[]>();
            SimpleMultipleSelectPage secondPage = new SimpleMultipleSelectPage();
            TestTree.Bind(secondPage, second, "Items", "SelectedIndex");
            secondPage.SelectionChanged += (s, e) => { raised.Add(e.SelectedIndex.ToArray()); second.SelectionChanged.Execute(e); };
            TestTree.Show(secondPage);

            // Both the model and the check boxes show nothing ticked after the restore.
            Assert.Empty(second.SelectedIndex);
            List<CheckBox> boxes = TestTree.Find<CheckBox>(secondPage);
            Assert.Equal(new bool?[] { false, false }, boxes.Select(b => b.IsChecked));
            // Tapping Tuesday now reports {1}, a tick starting from empty. This shows the page
            // took the restored state rather than the initial tick.
            TestTree.Tap(boxes[1]);
            Phone.DoEvents();
            Assert.Equal(new[] { new[] { 1 } }, raised);
        }

        // ---- DeletePage ----

        private class DeleteModel : DeletePageViewModel
        {
            /// <summary>
            /// Arguments received by OnEditing, one per reported tick change.
            /// </summary>
            public readonly List<DeleteEventArgs> Edits = new List<DeleteEventArgs>();
            public readonly List<DeleteEventArgs> Dones = new List<DeleteEventArgs>();
            /// <summary>
            /// Counts OnCanceled calls, since cancel carries no arguments.
            /// </summary>
            public int Cancels;

            public DeleteModel(int count)
            {
                AppName = "Notes";
                Title = "Delete";
                Fill(count);
            }

            /// <summary>The notes are not loaded yet.</summary>
            public DeleteModel()
            {
                AppName = "Notes";
                Title = "Delete";
            }

            /// <summary>
            /// Called by the counting constructor and, in the restore test, after RestorePageState
            /// has already run.
            /// </summary>
            public void Fill(int count)
            {
                Items = Enumerable.Range(0, count).Select(i => new DeletePageItemContext("Note " + i)).ToList();
            }

            protected override void OnEditing(DeleteEventArgs arg)
            {
                Edits.Add(arg);
            }

            protected override void OnDone(DeleteEventArgs arg)
            {
                Dones.Add(arg);
            }

            protected override void OnCanceled()
            {
                Cancels++;
            }
        }

        /// <summary>
        /// Also binds DeleteIndex and IsDoneEnabled, which the tests read from the model and
        /// through the Done button. Canceled passes null because OnCanceled takes no argument.
        /// </summary>
        private static DeletePage BindDeletePage(DeleteModel model)
        {
            DeletePage page = new DeletePage();
            TestTree.Bind(page, model, "AppName", "Title", "Items", "DeleteIndex", "IsDoneEnabled");
            page.Editing += (s, e) => model.Editing.Execute(e);
            page.Done += (s, e) => model.Done.Execute(e);
            page.Canceled += (s, e) => model.Canceled.Execute(null);
            return page;
        }

        private static Button DoneButton(DeletePage page)
        {
            // Finds the button by its string Content. Single asserts there is exactly one such
            // button.
            return TestTree.Find<Button>(page).Single(b => (string)b.Content == "Done");
        }

        private static Button CancelButton(DeletePage page)
        {
            return TestTree.Find<Button>(page).Single(b => (string)b.Content == "Cancel");
        }

        [Fact]
        public void DeletePageTickingRowsRaisesEditingAndEnablesDone()
        {
            DeleteModel model = new DeleteModel(4);
            DeletePage page = BindDeletePage(model);
            TestTree.Show(page);
            // Done starts disabled while no row is ticked.
            Assert.False(DoneButton(page).IsEnabled);

            List<CheckBox> boxes = TestTree.Find<CheckBox>(page);
            Assert.Equal(new[] { "Note 0", "Note 1", "Note 2", "Note 3" }, boxes.Select(b => TestTree.ShownTexts(b).Single()));
            // Ticking row 3 and then row 1 gives edits [3] and then [1, 3]. The indexes come out
            // ascending, not in tap order.
            TestTree.Tap(boxes[3]);
            Phone.DoEvents();
            TestTree.Tap(boxes[1]);
            Phone.DoEvents();

            Assert.Equal(new[] { new[] { 3 }, new[] { 1, 3 } }, model.Edits.Select(e => e.DeleteIndex.ToArray()));
            // Each of these edits was a tick, so every one carries IsDeleted true.
            Assert.All(model.Edits, e => Assert.True(e.IsDeleted));
            Assert.Equal(new[] { 1, 3 }, model.DeleteIndex);
            Assert.True(model.IsDoneEnabled);
            Assert.True(DoneButton(page).IsEnabled);
        }

        [Fact]
        public void DeletePageUntickingEveryRowDisablesDoneAgain()
        {
            DeleteModel model = new DeleteModel(3);
            DeletePage page = BindDeletePage(model);
            TestTree.Show(page);
            CheckBox box = TestTree.Find<CheckBox>(page)[0];

            // Tapping the same box twice ticks and then unticks it. The last edit reports
            // IsDeleted false with no indexes, and Done goes back to disabled.
            TestTree.Tap(box);
            Phone.DoEvents();
            TestTree.Tap(box);
            Phone.DoEvents();

            DeleteEventArgs last = model.Edits.Last();
            Assert.False(last.IsDeleted);
            Assert.Empty(last.DeleteIndex);
            Assert.Empty(model.DeleteIndex);
            Assert.False(DoneButton(page).IsEnabled);
        }

        [Fact]
        public void DeletePageDoneRaisesDoneWithTheTickedRows()
        {
            DeleteModel model = new DeleteModel(5);
            DeletePage page = BindDeletePage(model);
            TestTree.Show(page);
            List<CheckBox> boxes = TestTree.Find<CheckBox>(page);
            // Two ticks with a single DoEvents after them. Done must still carry both rows as {0,
            // 4}.
            TestTree.Tap(boxes[0]);
            TestTree.Tap(boxes[4]);
            Phone.DoEvents();

            TestTree.Tap(DoneButton(page));

            // Assert.Single also proves Done was raised exactly once.
            DeleteEventArgs done = Assert.Single(model.Dones);
            Assert.True(done.IsDeleted);
            Assert.Equal(new[] { 0, 4 }, done.DeleteIndex);
            Assert.Equal(0, model.Cancels);
        }

        [Fact]
        public void DeletePageCancelRaisesCanceled()
        {
            DeleteModel model = new DeleteModel(3);
            DeletePage page = BindDeletePage(model);
            TestTree.Show(page);
            TestTree.Tap(TestTree.Find<CheckBox>(page)[1]);
            Phone.DoEvents();

            // Cancel is raised once and Done is never raised, even with a row ticked.
            TestTree.Tap(CancelButton(page));

            Assert.Equal(1, model.Cancels);
            Assert.Empty(model.Dones);
        }

        [Fact]
        public void DeletePageScrollComesBackWhenTheNotesAreLoadedAfterTheRestore()
        {
            DeleteModel model = new DeleteModel(20);
            DeletePage page = BindDeletePage(model);
            TestTree.Show(page);
            // Run before scrolling, so the rows have height and the offset of 5 can be reached.
            ThemeRowHeights(page);
            // Ticks a row so there is state besides the scroll offset.
            TestTree.Tap(TestTree.Find<CheckBox>(page)[7]);
            Phone.DoEvents();
            // The user has scrolled the list five rows down (a drag here would be taken by the check box).
            List(page).ScrollViewer.ScrollToVerticalOffset(5);
            model.SavePageState();

            // The caller restores the page state first and loads its notes afterwards.
            DeleteModel second = new DeleteModel();
            DeletePage secondPage = BindDeletePage(second);
            Assert.True(second.RestorePageState());
            second.Fill(20);
            // Applied after Fill, because ThemeRowHeights requires rows to exist.
            ThemeRowHeights(secondPage);
            TestTree.Show(secondPage);

            Assert.Equal(5, List(secondPage).ScrollViewer.VerticalOffset);
        }

        [Fact]
        public void RestoredTicksPastTheEndOfAShrunkListAreDropped()
        {
            // Row 2 is ticked and saved. The restoring model has only 2 rows (indexes 0 and 1), so
            // index 2 is out of range and is dropped.
            DeleteModel notes = new DeleteModel(3);
            DeletePage page = BindDeletePage(notes);
            TestTree.Show(page);
            TestTree.Tap(TestTree.Find<CheckBox>(page)[2]);
            Phone.DoEvents();
            notes.SavePageState();
            DeleteModel fewerNotes = new DeleteModel(2);
            Assert.True(fewerNotes.RestorePageState());
            Assert.Empty(fewerNotes.DeleteIndex);

            // Here Tuesday (index 1) is ticked through the item context alone, with no page shown,
            // before the save.
            MultipleSelectModel days = new MultipleSelectModel(
                new SimpleMultipleSelectPageItemContext("Monday"),
                new SimpleMultipleSelectPageItemContext("Tuesday", true));
            days.SavePageState();
            MultipleSelectModel fewerDays = new MultipleSelectModel(new SimpleMultipleSelectPageItemContext("Monday"));
            // Restoring into a one-day list drops index 1, leaving an empty selection.
            Assert.True(fewerDays.RestorePageState());
            Assert.Empty(fewerDays.SelectedIndex);
        }

        // ---- SettingPage ----

        private class SettingModel : SettingPageViewModel
        {
            /// <summary>
            /// Sets the three properties the setting page binds.
            /// </summary>
            public SettingModel(string appName, string title, ImageSource icon)
            {
                AppName = appName;
                Title = title;
                AppIcon = icon;
            }

            /// <summary>
            /// Changes the bound values after the page is shown, to check that the display follows.
            /// </summary>
            public void Rename(string appName, string title)
            {
                AppName = appName;
                Title = title;
            }
        }

        [Fact]
        public void SettingPageShowsTheViewModelsAppNameTitleAndIcon()
        {
            BitmapImage icon = new BitmapImage(new Uri("/Images/AppIcon.png", UriKind.Relative));
            SettingModel model = new SettingModel("Attentive Phone", "Settings", icon);
            SettingPage page = new SettingPage();
            TestTree.Bind(page, model, "AppName", "Title", "AppIcon");
            TestTree.Show(page);

            List<string> texts = TestTree.ShownTexts(page);
            // The app name is shown in lower case and the title in upper case. For example,
            // "Attentive Phone" becomes "attentive phone" and "Settings" becomes "SETTINGS".
            Assert.Contains("attentive phone", texts);
            Assert.Contains("SETTINGS", texts);
            Image shown = TestTree.Find<Image>(page).Single();
            // The icon is set, so its single Image must be visible.
            Assert.Equal(Visibility.Visible, shown.Visibility);
            Assert.Same(icon, shown.Source);

            model.Rename("Night Owl", "Snooze");
            texts = TestTree.ShownTexts(page);
            Assert.Contains("night owl", texts);
            Assert.Contains("SNOOZE", texts);
        }

        // ---- page state ----

        /// <summary>The caller's phone page: saves the list's page state when left, restores it when shown again.</summary>
        private class SelectOwner : PhoneApplicationPage
        {
            /// <summary>
            /// Each owner creates its own 20-row model, so the second owner starts with no
            /// selection of its own.
            /// </summary>
            public readonly SelectModel Model = new SelectModel(20);
            public readonly SelectPage Page;

            public SelectOwner()
            {
                Page = BindSelectPage(Model, new List<int>(), new List<int>());
                Content = Page;
            }

            protected override void OnNavigatedTo(NavigationEventArgs e)
            {
                // Restores state whenever the page is navigated to.
                Model.RestorePageState();
            }

            protected override void OnNavigatedFrom(NavigationEventArgs e)
            {
                // Saves state whenever the page is left.
                Model.SavePageState();
            }
        }

        [Fact]
        public void SelectPageSelectionAndScrollComeBackAfterTheAppIsAway()
        {
            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            SelectOwner first = new SelectOwner();
            frame.Content = first;
            // Making the frame the root visual puts the owner page on screen. DoEvents then lets
            // it lay out before the drag.
            Application.Current.RootVisual = frame;
            Phone.DoEvents();
            // The user scrolls the list up by a finger's drag, then taps a row.
            Point start = Middle(TestTree.Find<Grid>(Rows(first.Page)[5]).Single());
            TouchScreen.Press(start);
            TouchScreen.Move(new Point(start.X, start.Y - 200));
            TouchScreen.Release();
            double scrolled = List(first.Page).ScrollViewer.VerticalOffset;
            Assert.True(scrolled > 0);
            // Taps row 7 after the scroll, giving index 7 to save.
            TestTree.Tap(Rows(first.Page)[7]);
            Assert.Equal(7, first.Model.SelectedIndex);

            // The app is sent away and its instance dropped; the phone starts it again on the same page.
            Lifetime.Deactivate();
            // A new Application, frame and owner stand for the app started again. All of the
            // second owner's selection and scroll must come from the saved state.
            new Application();
            frame = new PhoneApplicationFrame();
            SelectOwner second = new SelectOwner();
            frame.Content = second;
            Lifetime.Activate();
            Application.Current.RootVisual = frame;
            Phone.DoEvents();

            Assert.Equal(7, second.Model.SelectedIndex);
            Assert.Equal(7, List(second.Page).SelectedIndex);
            Assert.Equal(scrolled, List(second.Page).ScrollViewer.VerticalOffset);
            // Restoring the selection does not run OnSelected.
            Assert.Empty(second.Model.Selections);
        }

        // ---- the caller's side ----

        private static SListBox List(FrameworkElement page)
        {
            // Single asserts that each page holds exactly one SListBox.
            return TestTree.Find<SListBox>(page).Single();
        }

        private static List<ListBoxItem> Rows(FrameworkElement page)
        {
            // The rows in tree order. Tests index this list by item position.
            return TestTree.Find<ListBoxItem>(page);
        }

        private static List<TextBlock> Texts(FrameworkElement page)
        {
            return TestTree.Find<TextBlock>(page);
        }

        /// <summary>The phone's theme makes each check box row 72 high; the stand-in sizes none.</summary>
        private static void ThemeRowHeights(FrameworkElement page)
        {
            // Fails if there are no rows yet, so that setting heights is never silently skipped.
            Assert.NotEmpty(Rows(page));
            foreach (ListBoxItem row in Rows(page))
            {
                row.Height = 72;
            }
        }

        private static Point Middle(FrameworkElement element)
        {
            Point corner = TouchScreen.PositionOf(element);
            // PositionOf gives the top-left corner, and half the size is added to reach the
            // center. For example, a corner at (0, 100) with size 480×72 gives (240, 136).
            return new Point(corner.X + element.ActualWidth / 2, corner.Y + element.ActualHeight / 2);
        }
    }
}
