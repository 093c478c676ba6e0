using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRARIBEX.Common.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// The rearrange pages of BRARIBEXCommonControls as a library caller uses them: a view model
    /// derived from the page's abstract one, the page's properties bound to it and each page event
    /// handed to the view model's command of the same name; the page shown on the phone and worked
    /// through the touch screen (a row is dragged by pressing, moving and releasing on the list).
    /// </summary>
    [Collection("Device")]
    public class RearrangePagesTests
    {
        // The list starts at y 170 with rows of 72; the select and delete pages take a drag on the
        // grip column at the right (x 408-480); Done and Cancel are the halves of the menu bar.
        private const double LIST_TOP = 170, ROW = 72, GRIP_X = 444;
        /// <summary>
        /// Both taps hit y 764 on the menu bar; x 120 and x 360 are the middles of its two halves
        /// on a bar 480 wide, the width at which the grip column ends.
        /// </summary>
        private static readonly Point DONE = new Point(120, 764), CANCEL = new Point(360, 764);

        /// <summary>A freshly launched app: no page state kept.</summary>
        public RearrangePagesTests()
        {
            // xUnit makes a new instance per test, so every test starts from this fresh launch and
            // cannot see page state saved by another.
            TestTree.Launch();
        }

        [Fact]
        public void RearrangePageDragReportsTheNewOrderThenDoneHandsItBack()
        {
            RearrangeModel model = new RearrangeModel("A", "B", "C");
            RearrangePage page = ShowRearrangePage(model);

            // Nothing has changed yet, so a tap on Done must produce no call to OnDone.
            Tap(DONE);
            Assert.Empty(model.Dones);

            // The plain page takes the drag at x 240, mid-row, not on a grip column. Row 0 is
            // pressed at y 206 and dropped at y 350, row 2's middle, so A moves to the end, giving
            // B, C, A and [1, 2, 0].
            Drag(240, 0, 2);

            RearrangeEventArgs edit = Assert.Single(model.Edits);
            Assert.True(edit.IsRearranged);
            Assert.Equal(new[] { 1, 2, 0 }, edit.RearrangeIndex);
            Assert.Equal(new[] { "B", "C", "A" }, RowTexts(page));
            Assert.True(model.IsDoneEnabled);
            // The view model's RearrangeIndex matches the event's order, and the change enables
            // Done.
            Assert.Equal(new[] { 1, 2, 0 }, model.RearrangeIndex);

            // Done hands back the same order exactly once, with IsRearranged set.
            Tap(DONE);
            RearrangeEventArgs done = Assert.Single(model.Dones);
            Assert.True(done.IsRearranged);
            Assert.Equal(new[] { 1, 2, 0 }, done.RearrangeIndex);
        }

        [Fact]
        public void RearrangePageCancelRaisesCanceled()
        {
            RearrangeModel model = new RearrangeModel("A", "B", "C");
            ShowRearrangePage(model);

            // Canceled is forwarded with a null argument, since OnCanceled takes none; it must
            // count once and raise no Done.
            Tap(CANCEL);

            Assert.Equal(1, model.Cancels);
            Assert.Empty(model.Dones);
        }

        [Fact]
        public void RearrangeSelectPageDragAndTicksAreReportedTogether()
        {
            RearrangeSelectModel model = new RearrangeSelectModel("A", "B", "C", "D");
            RearrangeSelectPage page = ShowRearrangeSelectPage(model);

            // Pressed on the grip at y 422 (row 3) and dropped at y 278 (row 1): D moves up and B
            // and C shift down, so the order becomes [0, 3, 1, 2].
            Drag(GRIP_X, 3, 1);

            RearrangeSelectEventArgs edit = model.Edits.Last();
            Assert.Equal(new[] { 0, 3, 1, 2 }, edit.RearrangeIndex);
            Assert.Equal(new[] { "A", "D", "B", "C" }, RowTexts(page));
            Assert.True(model.IsDoneEnabled);

            // Taps the second and fourth check boxes, counted in the order TestTree.Find returns
            // them.
            TestTree.Tap(TestTree.Find<CheckBox>(page.FindName("lbx_rearrange") as UIElement)[1]);
            TestTree.Tap(TestTree.Find<CheckBox>(page.FindName("lbx_rearrange") as UIElement)[3]);
            Phone.DoEvents();

            // The last edit carries the whole state: the earlier drag's order is still reported
            // together with the new ticks.
            edit = model.Edits.Last();
            Assert.True(edit.IsRearranged);
            Assert.Equal(new[] { 0, 3, 1, 2 }, edit.RearrangeIndex);
            Assert.True(edit.IsSelectd);
            // The expected SelectIndex [1, 3] matches the two tapped boxes, counted in that same
            // order.
            Assert.Equal(new[] { 1, 3 }, edit.SelectIndex);
            Assert.Equal(new[] { 1, 3 }, model.SelectIndex);
        }

        [Fact]
        public void RearrangeDeletePageDragAndDeleteBoxesAreReportedTogether()
        {
            RearrangeDeleteModel model = new RearrangeDeleteModel("A", "B", "C", "D");
            RearrangeDeletePage page = new RearrangeDeletePage();
            // Built by hand like the helpers, with DeleteIndex as an extra bound property.
            TestTree.Bind(page, model, "AppName", "Title", "Items", "RearrangeIndex", "DeleteIndex", "IsDoneEnabled");
            page.Editing += (s, e) => model.Editing.Execute(e);
            page.Done += (s, e) => model.Done.Execute(e);
            page.Canceled += (s, e) => model.Canceled.Execute(null);
            TestTree.Show(page);

            // Row 0 dragged to row 2 on the grip gives B, C, A, D and [1, 2, 0, 3]; no box is
            // ticked yet, so IsDeleted is false.
            Drag(GRIP_X, 0, 2);

            RearrangeDeleteEventArgs edit = model.Edits.Last();
            Assert.True(edit.IsRearranged);
            Assert.Equal(new[] { 1, 2, 0, 3 }, edit.RearrangeIndex);
            Assert.False(edit.IsDeleted);
            Assert.Equal(new[] { "B", "C", "A", "D" }, RowTexts(page));

            // Ticks the third box; the edit then reports DeleteIndex [2] alongside the unchanged
            // order, and Done later returns both.
            TestTree.Tap(TestTree.Find<CheckBox>(page.FindName("lbx_rearrange") as UIElement)[2]);
            Phone.DoEvents();

            edit = model.Edits.Last();
            Assert.True(edit.IsDeleted);
            Assert.Equal(new[] { 2 }, edit.DeleteIndex);
            Assert.Equal(new[] { 1, 2, 0, 3 }, edit.RearrangeIndex);
            Assert.Equal(new[] { 2 }, model.DeleteIndex);
            Assert.True(model.IsDoneEnabled);

            Tap(DONE);
            RearrangeDeleteEventArgs done = Assert.Single(model.Dones);
            Assert.Equal(new[] { 1, 2, 0, 3 }, done.RearrangeIndex);
            Assert.Equal(new[] { 2 }, done.DeleteIndex);
        }

        [Fact]
        public void RearrangePagesFilledInLandscapeTakeADragFromALowerRowOnceTurnedToPortrait()
        {
            RearrangeSelectPage selectPage = new RearrangeSelectPage();
            RearrangeSelectModel selectModel = new RearrangeSelectModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            selectPage.Editing += (s, e) => selectModel.Editing.Execute(e);
            // Both pages go through the same steps with only Editing hooked up. Each expects row 6
            // moved to position 1 and rows 1-5 shifted down one place, giving [0, 6, 1, 2, 3, 4,
            // 5, 7, 8, 9].
            FillInLandscapeTurnToPortraitAndDragRowSixUp(selectPage, RearrangeSelectPage.PageOrientationProperty, selectModel);
            Assert.Equal(new[] { 0, 6, 1, 2, 3, 4, 5, 7, 8, 9 }, selectModel.RearrangeIndex);

            RearrangeDeletePage deletePage = new RearrangeDeletePage();
            RearrangeDeleteModel deleteModel = new RearrangeDeleteModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            deletePage.Editing += (s, e) => deleteModel.Editing.Execute(e);
            FillInLandscapeTurnToPortraitAndDragRowSixUp(deletePage, RearrangeDeletePage.PageOrientationProperty, deleteModel);
            Assert.Equal(new[] { 0, 6, 1, 2, 3, 4, 5, 7, 8, 9 }, deleteModel.RearrangeIndex);
        }

        [Fact]
        public void RearrangePageOrderSavedOnLeavingComesBackOnReturn()
        {
            RearrangeModel model = new RearrangeModel("A", "B", "C");
            ShowRearrangePage(model);
            Drag(240, 0, 2);

            // The owner navigates away, then comes back with a new page and view model.
            Assert.True(model.SavePageState());
            RearrangePage page = new RearrangePage();
            RearrangeModel returned = new RearrangeModel("A", "B", "C");
            // The state is restored into the new view model before Bind, so the page receives the
            // restored order and the enabled Done when it is first bound.
            Assert.True(returned.RestorePageState());
            TestTree.Bind(page, returned, "AppName", "Title", "Items", "RearrangeIndex", "IsDoneEnabled");
            page.Done += (s, e) => returned.Done.Execute(e);
            TestTree.Show(page);

            Assert.Equal(new[] { "B", "C", "A" }, RowTexts(page));
            Assert.True(returned.IsDoneEnabled);
            Tap(DONE);
            RearrangeEventArgs done = Assert.Single(returned.Dones);
            Assert.True(done.IsRearranged);
            Assert.Equal(new[] { 1, 2, 0 }, done.RearrangeIndex);
        }

        [Fact]
        public void RearrangePageRowDroppedOnItsPlaceOrMovedBackReportsNoRearrange()
        {
            RearrangeModel model = new RearrangeModel("A", "B", "C");
            RearrangePage page = ShowRearrangePage(model);

            // Dropping a row on its own place reports nothing, so Edits stays empty.
            Drag(240, 1, 1);
            Assert.Empty(model.Edits);

            Drag(240, 0, 2);
            // Moving A to the end and back gives the original order again. The last edit then
            // reports no rearrange, Done is disabled again, and a tap on it does nothing.
            Drag(240, 2, 0);

            RearrangeEventArgs edit = model.Edits.Last();
            Assert.False(edit.IsRearranged);
            Assert.Equal(new[] { 0, 1, 2 }, edit.RearrangeIndex);
            Assert.Equal(new[] { "A", "B", "C" }, RowTexts(page));
            Assert.False(model.IsDoneEnabled);
            Tap(DONE);
            Assert.Empty(model.Dones);
        }

        [Fact]
        public void RearrangePageRowHeldPastTheBottomScrollsTheListAndDropsOnTheRowThenThere()
        {
            RearrangeModel model = new RearrangeModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            RearrangePage page = ShowRearrangePage(model);

            // Row 0 is pressed at y 206 and held at y 670 for one second before the release. The
            // list must scroll 3 rows, to offset 3.0, and the held row lands at the end, giving
            // [1, 2, ..., 9, 0].
            TouchScreen.Press(new Point(240, LIST_TOP + ROW / 2));
            TouchScreen.Move(new Point(240, LIST_TOP + 500));
            Phone.AdvanceClock(TimeSpan.FromSeconds(1));
            TouchScreen.Release();

            Assert.Equal(3.0, ((SListBox)page.FindName("lbx_rearrange")).ScrollViewer.VerticalOffset);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }, model.Edits.Last().RearrangeIndex);
        }

        [Fact]
        public void RearrangeSelectPageRowHeldAtTheTopScrollsBackAndDropsOnTheRowThenThere()
        {
            RearrangeSelectModel model = new RearrangeSelectModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            RearrangeSelectPage page = ShowRearrangeSelectPage(model);
            SListBox list = (SListBox)page.FindName("lbx_rearrange");
            // Slides the list 3 rows, so the fifth visible row now shows item 7.
            ScrollList(3);
            Assert.Equal(3.0, list.ScrollViewer.VerticalOffset);

            // y 494 is the middle of the fifth visible row, 4 * 72 + 36 below the list top, which
            // holds item 7 at offset 3. Held at y 180 for one second, the list scrolls back to 0
            // and item 7 lands first.
            TouchScreen.Press(new Point(GRIP_X, LIST_TOP + 4 * ROW + ROW / 2));
            TouchScreen.Move(new Point(GRIP_X, LIST_TOP + 10));
            Phone.AdvanceClock(TimeSpan.FromSeconds(1));
            TouchScreen.Release();
            Phone.DoEvents();

            Assert.Equal(0.0, list.ScrollViewer.VerticalOffset);
            Assert.Equal(new[] { 7, 0, 1, 2, 3, 4, 5, 6, 8, 9 }, model.Edits.Last().RearrangeIndex);
        }

        [Fact]
        public void RearrangeSelectPageStateBringsBackOrderTicksAndScroll()
        {
            RearrangeSelectModel model = new RearrangeSelectModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            RearrangeSelectPage page = ShowRearrangeSelectPage(model);
            // Builds all three parts of the state: row 0 dragged below row 1, the second box
            // ticked, and the list scrolled 2 rows.
            Drag(GRIP_X, 0, 1);
            TestTree.Tap(TestTree.Find<CheckBox>(page.FindName("lbx_rearrange") as UIElement)[1]);
            Phone.DoEvents();
            ScrollList(2);

            Assert.True(model.SavePageState());
            RearrangeSelectPage returnedPage = new RearrangeSelectPage();
            RearrangeSelectModel returned = new RearrangeSelectModel("0", "1", "2", "3", "4", "5", "6", "7", "8", "9");
            // Restored before the new page is bound and shown; the returned page gets no event
            // handlers, only the bound properties.
            Assert.True(returned.RestorePageState());
            TestTree.Bind(returnedPage, returned, "AppName", "Title", "Items", "RearrangeIndex", "SelectIndex", "IsDoneEnabled");
            TestTree.Show(returnedPage);

            // Only the first three rows and boxes are checked.
            Assert.Equal(new[] { "1", "0", "2" }, RowTexts(returnedPage).Take(3));
            Assert.Equal(new bool?[] { false, true, false },
                TestTree.Find<CheckBox>(returnedPage.FindName("lbx_rearrange") as UIElement).Take(3).Select(box => box.IsChecked));
            Assert.Equal(new[] { 1, 0, 2, 3, 4, 5, 6, 7, 8, 9 }, returned.RearrangeIndex);
            Assert.Equal(new[] { 1 }, returned.SelectIndex);
            Assert.Equal(2.0, ((SListBox)returnedPage.FindName("lbx_rearrange")).ScrollViewer.VerticalOffset);
        }

        private static RearrangePage ShowRearrangePage(RearrangeModel model)
        {
            RearrangePage page = new RearrangePage();
            // Bind pairs the listed properties by name, so each must exist on both the page and
            // the view model.
            TestTree.Bind(page, model, "AppName", "Title", "Items", "RearrangeIndex", "IsDoneEnabled");
            // Each page event runs the view model's command of the same name with the event's
            // argument; Canceled passes null.
            page.Editing += (s, e) => model.Editing.Execute(e);
            page.Done += (s, e) => model.Done.Execute(e);
            page.Canceled += (s, e) => model.Canceled.Execute(null);
            TestTree.Show(page);
            return page;
        }

        private static RearrangeSelectPage ShowRearrangeSelectPage(RearrangeSelectModel model)
        {
            RearrangeSelectPage page = new RearrangeSelectPage();
            TestTree.Bind(page, model, "AppName", "Title", "Items", "RearrangeIndex", "SelectIndex", "IsDoneEnabled");
            page.Editing += (s, e) => model.Editing.Execute(e);
            page.Done += (s, e) => model.Done.Execute(e);
            page.Canceled += (s, e) => model.Canceled.Execute(null);
            TestTree.Show(page);
            return page;
        }

        /// <summary>
        /// The page on the caller's phone page, which hands each turn of the phone to the page's
        /// PageOrientation; the phone page is then turned to landscape.
        /// </summary>
        private static void FillInLandscapeTurnToPortraitAndDragRowSixUp(UserControl page, DependencyProperty orientation, object model)
        {
            PhoneApplicationPage owner = TestTree.Show(page);
            // Handing e.Orientation to the dependency property passed in lets one helper serve
            // both page types.
            owner.OrientationChanged += (s, e) => page.SetValue(orientation, e.Orientation);
            owner.SupportedOrientations = SupportedPageOrientation.Landscape;
            // Runs the turn to landscape before the items are bound, so the list is filled while
            // the page is in landscape.
            Phone.DoEvents();
            TestTree.Bind(page, model, "Items", "RearrangeIndex");

            // Turned back to portrait, the drag presses row 6 at y 638 and drops it at row 1's
            // middle, y 278.
            owner.SupportedOrientations = SupportedPageOrientation.Portrait;
            Phone.DoEvents();
            Drag(GRIP_X, 6, 1);
        }

        /// <summary>A finger slides the rows up over the text column by the given number of rows.</summary>
        private static void ScrollList(int rows)
        {
            // For rows 3, the press is at row 5's middle, y 566, and the move goes to y 350: 216
            // pixels, or three rows of 72. x 200 keeps the finger off the grip column, so the
            // slide scrolls instead of dragging.
            TouchScreen.Press(new Point(200, LIST_TOP + 5 * ROW + ROW / 2));
            TouchScreen.Move(new Point(200, LIST_TOP + (5 - rows) * ROW + ROW / 2));
            TouchScreen.Release();
        }

        /// <summary>A finger presses a row, moves over another row's place, rests there a tick and lifts.</summary>
        private static void Drag(double x, int fromRow, int toRow)
        {
            // Press and move both aim at row middles, y = 170 + row * 72 + 36, so row 2 is at y
            // 350.
            TouchScreen.Press(new Point(x, LIST_TOP + fromRow * ROW + ROW / 2));
            TouchScreen.Move(new Point(x, LIST_TOP + toRow * ROW + ROW / 2));
            Phone.AdvanceClock(TimeSpan.FromMilliseconds(40));
            TouchScreen.Release();
            // Runs pending work so the page has handled the drop and raised Editing before the
            // caller asserts.
            Phone.DoEvents();
        }

        private static void Tap(Point point)
        {
            // Press and release at one point with no clock advance; the page's pending work then
            // runs.
            TouchScreen.Press(point);
            TouchScreen.Release();
            Phone.DoEvents();
        }

        /// <summary>The texts shown in the list's rows, top to bottom.</summary>
        private static string[] RowTexts(FrameworkElement page)
        {
            // Takes the first TextBlock in each row; First throws on a row with none.
            return TestTree.Find<ListBoxItem>(page)
                .Select(row => TestTree.Find<TextBlock>(row).First().Text)
                .ToArray();
        }

        /// <summary>
        /// Records each argument its overrides receive, so tests can read the last edit or the
        /// single done. AppName and Title are set here for the plain page's bound properties.
        /// </summary>
        private sealed class RearrangeModel : RearrangePageViewModel
        {
            public readonly List<RearrangeEventArgs> Edits = new List<RearrangeEventArgs>();
            public readonly List<RearrangeEventArgs> Dones = new List<RearrangeEventArgs>();
            public int Cancels;

            public RearrangeModel(params string[] texts)
            {
                AppName = "App";
                Title = "Order";
                Items = texts.Select(text => new RearrangePageItemContext(text)).ToList();
            }

            protected override void OnEditing(RearrangeEventArgs arg)
            {
                Edits.Add(arg);
            }

            protected override void OnDone(RearrangeEventArgs arg)
            {
                Dones.Add(arg);
            }

            protected override void OnCanceled()
            {
                Cancels++;
            }
        }

        /// <summary>
        /// Overrides only OnEditing, so Done and Canceled reach its base class without being
        /// recorded.
        /// </summary>
        private sealed class RearrangeSelectModel : RearrangeSelectPageViewModel
        {
            public readonly List<RearrangeSelectEventArgs> Edits = new List<RearrangeSelectEventArgs>();

            public RearrangeSelectModel(params string[] texts)
            {
                Items = texts.Select(text => new RearrangeSelectPageItemContext(text)).ToList();
            }

            protected override void OnEditing(RearrangeSelectEventArgs arg)
            {
                Edits.Add(arg);
            }
        }

        /// <summary>
        /// Records edits and dones; it has no OnCanceled override.
        /// </summary>
        private sealed class RearrangeDeleteModel : RearrangeDeletePageViewModel
        {
            public readonly List<RearrangeDeleteEventArgs> Edits = new List<RearrangeDeleteEventArgs>();
            public readonly List<RearrangeDeleteEventArgs> Dones = new List<RearrangeDeleteEventArgs>();

            public RearrangeDeleteModel(params string[] texts)
            {
                Items = texts.Select(text => new RearrangeDeletePageItemContext(text)).ToList();
            }

            protected override void OnEditing(RearrangeDeleteEventArgs arg)
            {
                Edits.Add(arg);
            }

            protected override void OnDone(RearrangeDeleteEventArgs arg)
            {
                Dones.Add(arg);
            }
        }
    }
}
