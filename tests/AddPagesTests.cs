/*
 * Each test shows a page bound to a view model, works it through the touch screen, the keyboard
 * and the phone clock, and then checks the shared events log. For AddPage, Bind writes the page's
 * events straight into the log. For AddSelectPage, Show passes each page event to a view model
 * command, and the PickViewModel hooks write into the same list. The page-state tests save through
 * one view model and restore into a fresh one, then check that text, selection and scroll come
 * back without any event. The helpers at the end find the edit box, its button image and the
 * result rows in the shown tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRARIBEX.Common.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// AddPage and AddSelectPage as a library caller uses them: the page shown by the app, its
    /// dependency properties bound to a view model, its events handed to the view model, and the
    /// user typing and tapping on the touch screen.
    /// </summary>
    [Collection("Device")]
    public class AddPagesTests
    {
        /// <summary>
        /// Every handler writes here as "EventName argument". xUnit builds a new instance for each
        /// test, so each test starts with an empty log.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public AddPagesTests()
        {
            // Runs before every test, because xUnit constructs the class once per test.
            TestTree.Launch();
        }

        // ---- AddPage ----

        [Fact]
        public void AddPageTypingAKeywordRaisesKeyWordChanged()
        {
            AddPage page = ShowAddPage(new SearchViewModel());

            // Each keystroke raises KeyWordChanged with the whole text typed so far, so "ab" logs
            // "a" and then "ab".
            Type(page, "ab");

            Assert.Equal(new[] { "KeyWordChanged a", "KeyWordChanged ab" }, events);
        }

        [Fact]
        public void AddPageEnterRaisesEnterKeyPressedWithTheKeyword()
        {
            AddPage page = ShowAddPage(new SearchViewModel());
            Type(page, "ab");
            // Drops the typing events so that only what the Enter key raises is checked.
            events.Clear();

            // The newline is the Enter key: it raises EnterKeyPressed with the current keyword and
            // no KeyWordChanged.
            TouchScreen.TypeText("\n");

            Assert.Equal(new[] { "EnterKeyPressed ab" }, events);
        }

        [Fact]
        public void AddPageSearchButtonRaisesSearchTriggered()
        {
            AddPage page = ShowAddPage(new SearchViewModel());
            // In this style the edit button raises SearchTriggered; in CLEAR style the same button
            // empties the box instead.
            page.EditStyle = AddPageEditStyle.SERACH;
            Type(page, "ab");
            events.Clear();

            TouchScreen.Tap(EditButton(page));
            // The log is read only after queued dispatcher work has run.
            Phone.DoEvents();

            Assert.Equal(new[] { "SearchTriggered ab" }, events);
        }

        [Fact]
        public void AddPageTappingAResultRaisesItemSelectedWithItsIndex()
        {
            SearchViewModel vm = new SearchViewModel();
            AddPage page = ShowAddPage(vm);
            // Setting Items after the page is shown reaches it only through the "Items" binding
            // and the view model's change notification.
            vm.Items = Results(3);
            Assert.Equal(new[] { "result 1", "match 1" }, TestTree.ShownTexts(TestTree.Find<ListBoxItem>(page)[1]));

            TouchScreen.Tap(Row(page, "result 1"));
            TouchScreen.Tap(Row(page, "result 1"));
            TouchScreen.Tap(Row(page, "result 2"));

            // The selection is reset after each tap, so the same row can be added again.
            Assert.Equal(new[] { "ItemSelected 1", "ItemSelected 1", "ItemSelected 2" }, events);
        }

        [Fact]
        public void AddPageLongListShowsItsFirstRowsThenTheRestAfter300ms()
        {
            // The first 8 of 20 rows appear at once; the other 12 appear only when the clock
            // reaches 300 ms, not at 299.
            SearchViewModel vm = new SearchViewModel();
            AddPage page = ShowAddPage(vm);

            vm.Items = Results(20);
            Assert.Equal(8, TestTree.Find<ListBoxItem>(page).Count);

            Phone.AdvanceClock(TimeSpan.FromMilliseconds(299));
            Assert.Equal(8, TestTree.Find<ListBoxItem>(page).Count);

            Phone.AdvanceClock(TimeSpan.FromMilliseconds(1));
            Assert.Equal(20, TestTree.Find<ListBoxItem>(page).Count);
        }

        // ---- AddSelectPage ----

        [Fact]
        public void AddSelectPageTickingResultsRaisesSelectionChangedWithTheTickedIndices()
        {
            PickViewModel vm = new PickViewModel();
            AddSelectPage page = ShowAddSelectPage(vm);
            // Three rows are created with row 0 already ticked, so ticking row 2 makes the
            // selection {0, 2}.
            vm.Load(true, false, false);
            Phone.DoEvents();
            // AddSelectPage rows show the match text before the name, the reverse of AddPage rows.
            Assert.Equal(new[] { "match 2", "result 2" }, TestTree.ShownTexts(TestTree.Find<ListBoxItem>(page)[2]));

            TouchScreen.Tap(TestTree.Find<CheckBox>(page)[2]);
            Phone.DoEvents();
            Assert.Equal(new[] { "SelectionChanged 0,2" }, events);
            // The event carries every ticked index, not just the newly ticked one, and the bound
            // SelectedIndex follows it.
            Assert.Equal(new[] { 0, 2 }, vm.SelectedIndex);

            // Ticked and unticked again before the page looks: the same as SelectedIndex, no event.
            TouchScreen.Tap(TestTree.Find<CheckBox>(page)[1]);
            TouchScreen.Tap(TestTree.Find<CheckBox>(page)[1]);
            Phone.DoEvents();
            Assert.Equal(new[] { "SelectionChanged 0,2" }, events);
        }

        [Fact]
        public void AddSelectPageRaisesTheKeywordEvents()
        {
            AddSelectPage page = ShowAddSelectPage(new PickViewModel());
            page.EditStyle = AddSelectPageEditStyle.SERACH;

            // One call logs two KeyWordChanged entries and then EnterKeyPressed, and the later tap
            // adds SearchTriggered with the same keyword.
            Type(page, "ab\n");
            TouchScreen.Tap(EditButton(page));
            Phone.DoEvents();

            Assert.Equal(new[] { "KeyWordChanged a", "KeyWordChanged ab", "EnterKeyPressed ab", "SearchTriggered ab" }, events);
        }

        // ---- page state ----

        [Fact]
        public void AddSelectPageTextAndSelectionComeBackWhenTheOwnerReturns()
        {
            PickViewModel vm = new PickViewModel();
            AddSelectPage page = ShowAddSelectPage(vm);
            // No row starts ticked, so after the tap the only selected index is 1.
            vm.Load(false, false, false);
            Type(page, "ab");
            TouchScreen.Tap(TestTree.Find<CheckBox>(page)[1]);
            Phone.DoEvents();

            // The owner navigates away; the app is ended, then started again on the owner page.
            Assert.True(vm.SavePageState());
            // Clears the log so the restore below can be checked to raise nothing.
            events.Clear();
            PickViewModel vm2 = new PickViewModel();
            // The same three rows are loaded before RestorePageState, so the saved index 1 points
            // at an existing row.
            vm2.Load(false, false, false);
            AddSelectPage page2 = new AddSelectPage();
            Assert.True(vm2.RestorePageState());
            Phone.DoEvents();
            // The page is bound and shown only after the restore, so it picks up the restored text
            // and selection from the view model.
            Show(page2, vm2);

            Assert.Equal("ab", EditBox(page2).Text);
            Assert.Equal(new[] { 1 }, vm2.SelectedIndex);
            // The tick marks follow the restored SelectedIndex {1}.
            Assert.Equal(new bool?[] { false, true, false }, TestTree.Find<CheckBox>(page2).Select(b => b.IsChecked));
            Assert.Empty(events);

            // Next time the owner's list has shrunk to one row: the saved row 1 is gone, so
            // nothing comes back selected.
            Assert.True(vm2.SavePageState());
            PickViewModel vm3 = new PickViewModel();
            // This single row is loaded as ticked, yet after the restore it is unticked, so the
            // saved selection replaces the loaded one.
            vm3.Load(true);
            Assert.True(vm3.RestorePageState());
            Phone.DoEvents();

            Assert.Empty(vm3.SelectedIndex);
            Assert.False(vm3.Items.Single().Selected);
        }

        [Fact]
        public void AddPageTextAndScrollComeBackWithTheWholeList()
        {
            SearchViewModel vm = new SearchViewModel();
            AddPage page = ShowAddPage(vm);
            Type(page, "ab");
            vm.Items = Results(20);
            // Waits the full 300 ms so all 20 rows exist before the drag.
            Phone.AdvanceClock(TimeSpan.FromMilliseconds(300));
            Point list = TouchScreen.PositionOf(TestTree.Find<SListBox>(page).Single());
            TouchScreen.Press(new Point(list.X + 240, list.Y + 300));
            // The finger drags up by 3 × 72 pixels, and the expected offset is 3.0, so the offset
            // is counted in rows rather than in pixels.
            TouchScreen.Move(new Point(list.X + 240, list.Y + 300 - 3 * 72));
            TouchScreen.Release();
            Assert.Equal(3.0, TestTree.Find<SListBox>(page).Single().ScrollViewer.VerticalOffset);

            Assert.True(vm.SavePageState());
            events.Clear();
            SearchViewModel vm2 = new SearchViewModel();
            AddPage page2 = new AddPage();
            Assert.True(vm2.RestorePageState());
            // Binding follows the restore, and Items is set before the page is shown.
            Bind(page2, vm2);
            vm2.Items = Results(20);
            TestTree.Show(page2);

            Assert.Equal("ab", EditBox(page2).Text);
            // The restored list comes whole at once, so the saved offset lands on its row.
            Assert.Equal(20, TestTree.Find<ListBoxItem>(page2).Count);
            Assert.Equal(3.0, TestTree.Find<SListBox>(page2).Single().ScrollViewer.VerticalOffset);
            Assert.Empty(events);
        }

        // ---- the rules these jobs rest on ----

        [Fact]
        public void AddPageClearButtonShowsWithTextAndEmptiesTheKeyword()
        {
            AddPage page = ShowAddPage(new SearchViewModel());
            page.EditStyle = AddPageEditStyle.CLEAR;
            // The button's parent is hidden while the box is empty.
            Assert.Equal(Visibility.Collapsed, ((FrameworkElement)EditButton(page).Parent).Visibility);

            Type(page, "a");
            Assert.Equal(Visibility.Visible, ((FrameworkElement)EditButton(page).Parent).Visibility);
            TouchScreen.Tap(EditButton(page));

            // Clearing raises KeyWordChanged with the empty string, so the log ends with
            // "KeyWordChanged " followed by nothing.
            Assert.Equal("", EditBox(page).Text);
            Assert.Equal(Visibility.Collapsed, ((FrameworkElement)EditButton(page).Parent).Visibility);
            Assert.Equal(new[] { "KeyWordChanged a", "KeyWordChanged " }, events);
        }

        [Fact]
        public void AddPageNewKeywordDropsTheRestOfTheOldList()
        {
            SearchViewModel vm = new SearchViewModel();
            AddPage page = ShowAddPage(vm);
            vm.Items = Results(20);

            // A new keyword arrives while 12 rows are still pending, and after 300 ms only the
            // first 8 remain, so the pending rows are dropped.
            Type(page, "a");
            Phone.AdvanceClock(TimeSpan.FromMilliseconds(300));

            Assert.Equal(8, TestTree.Find<ListBoxItem>(page).Count);
        }

        [Fact]
        public void AddPageWithoutAppNameShowsOneFirstRowMore()
        {
            SearchViewModel vm = new SearchViewModel();
            AddPage page = ShowAddPage(vm);
            // With the app name hidden, the first batch is 9 rows instead of 8.
            page.IsAppNameVisible = false;

            vm.Items = Results(20);

            Assert.Equal(9, TestTree.Find<ListBoxItem>(page).Count);
        }

        // ---- the caller: view models, binding, the shown page ----

        /// <summary>A search view model: the results it found for the keyword.</summary>
        private class SearchViewModel : AddPageViewModel
        {
            private ICollection<AddPageItemContext> items;

            public ICollection<AddPageItemContext> Items
            {
                get { return items; }
                set
                {
                    items = value;
                    // Without this notification, Items set after the page is shown would never
                    // reach it.
                    RaisePropertyChanged("Items");
                }
            }
        }

        /// <summary>A pick view model; the page's events go to its commands, which call these hooks.</summary>
        private class PickViewModel : AddSelectPageViewModel
        {
            /// <summary>
            /// Show sets this to the test's log, so it must be set before the page raises anything.
            /// </summary>
            public List<string> Events;

            public void Load(params bool[] selected)
            {
                // Row i is named "result i" with the match "match i", and it starts ticked when
                // the i-th flag is true.
                Items = selected.Select((s, i) => new AddSelectPageItemContext("result " + i, "match " + i, s)).ToList();
            }

            protected override void OnSelectionChanged(ICollection<int> selectedIndex)
            {
                // string.Join turns {0, 2} into "0,2".
                Events.Add("SelectionChanged " + string.Join(",", selectedIndex));
            }

            protected override void OnKeyWordChanged(string keyWord)
            {
                Events.Add("KeyWordChanged " + keyWord);
            }

            protected override void OnEnterKeyPressed(string keyWord)
            {
                Events.Add("EnterKeyPressed " + keyWord);
            }

            protected override void OnSearchTriggered(string keyWord)
            {
                Events.Add("SearchTriggered " + keyWord);
            }
        }

        private AddPage ShowAddPage(SearchViewModel vm)
        {
            AddPage page = new AddPage();
            // Binding and event handlers are attached before the page is shown.
            Bind(page, vm);
            TestTree.Show(page);
            return page;
        }

        private void Bind(AddPage page, SearchViewModel vm)
        {
            // Only Items is bound here, whereas AddSelectPage also binds SelectedIndex.
            TestTree.Bind(page, vm, "Items");
            page.ItemSelected += (s, e) => events.Add("ItemSelected " + e.SelectedIndex);
            page.KeyWordChanged += (s, e) => events.Add("KeyWordChanged " + e.KeyWord);
            page.EnterKeyPressed += (s, e) => events.Add("EnterKeyPressed " + e.KeyWord);
            page.SearchTriggered += (s, e) => events.Add("SearchTriggered " + e.KeyWord);
        }

        private AddSelectPage ShowAddSelectPage(PickViewModel vm)
        {
            AddSelectPage page = new AddSelectPage();
            Show(page, vm);
            return page;
        }

        private void Show(AddSelectPage page, PickViewModel vm)
        {
            vm.Events = events;
            TestTree.Bind(page, vm, "Items", "SelectedIndex");
            // The event args are passed as the command parameter, so the hooks run only through
            // the view model's commands.
            page.SelectionChanged += (s, e) => vm.SelectionChanged.Execute(e);
            page.KeyWordChanged += (s, e) => vm.KeyWordChanged.Execute(e);
            page.EnterKeyPressed += (s, e) => vm.EnterKeyPressed.Execute(e);
            page.SearchTriggered += (s, e) => vm.SearchTriggered.Execute(e);
            TestTree.Show(page);
        }

        private static List<AddPageItemContext> Results(int count)
        {
            // Returns a fresh list on each call, with row i as "result i" and "match i".
            return Enumerable.Range(0, count).Select(i => new AddPageItemContext("result " + i, "match " + i)).ToList();
        }

        // ---- the screen ----

        /// <summary>Taps the page's edit box and types the text on the keyboard.</summary>
        private static void Type(UserControl page, string text)
        {
            // Tapping the inner EditBox first gives it the keyboard, so the typed text goes into
            // it.
            TouchScreen.Tap(EditBox(page).EditBox);
            TouchScreen.TypeText(text);
        }

        private static CompCtrlEditBox EditBox(UserControl page)
        {
            return TestTree.Find<CompCtrlEditBox>(page).Single();
        }

        private static Image EditButton(UserControl page)
        {
            // The edit box's single image is its button; the CLEAR test checks the visibility of
            // that image's parent.
            return TestTree.Find<Image>(EditBox(page)).Single();
        }

        private static TextBlock Row(UserControl page, string text)
        {
            // Only TextBlocks inside list items are searched, so the edit box never matches, and
            // Single requires the text to appear once.
            return TestTree.Find<ListBoxItem>(page).SelectMany(TestTree.Find<TextBlock>).Single(t => t.Text == text);
        }
    }
}
