using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BRARIBEX.Common.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AttentivePhone.Tests
{
    /// <summary>
    /// The compound controls of BRARIBEXCommonControls as a caller's page uses them: placed in the
    /// shown tree, their properties set, their events handled, and worked by taps and typing on
    /// the touch screen; and page state kept through PageStateManager.
    /// </summary>
    [Collection("Device")]
    public class CompoundControlsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so this list starts empty each
        /// time. Handlers append plain names such as "Checked", or for radio buttons the button
        /// text first. Most assertions compare the whole sequence, so both count and order matter.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public CompoundControlsTests()
        {
            // Runs once per test for the same reason, so each test starts from a freshly launched
            // app.
            TestTree.Launch();
        }

        // ---- check boxes, delete box, radio buttons, toggle switch ----

        public static IEnumerable<object[]> CheckBoxes()
        {
            // Each string must match a case label in the theory below; any name other than the
            // first two falls through to the default branch and builds a CompCtrlDeleteBox.
            yield return new object[] { "CompCtrlCheckBox" };
            yield return new object[] { "CompCtrlAutoSizeCheckBox" };
            yield return new object[] { "CompCtrlDeleteBox" };
        }

        /// <summary>
        /// The taps go to the inner toggle button each control exposes, not to the outer control,
        /// so the test checks that the control relays that button's state as its own Checked and
        /// Unchecked events and its own IsChecked.
        /// </summary>
        [Theory]
        [MemberData(nameof(CheckBoxes))]
        public void TapTogglesTheBoxAndRaisesCheckedThenUnchecked(string kind)
        {
            // Every branch sets both locals, so the shared tap and assert steps after the switch
            // work for all three kinds.
            ToggleButton box;
            Func<bool?> isChecked;
            switch (kind)
            {
                case "CompCtrlCheckBox":
                    Label label = new Label { Text = "Mute on flip" };
                    CompCtrlCheckBox checkBox = new CompCtrlCheckBox();
                    // Binds the control's Text to the Label's Text; since Label raises
                    // PropertyChanged through ObservableObject.Set, the later change of label.Text
                    // reaches the shown text without touching the control.
                    TestTree.Bind(checkBox, label, "Text");
                    checkBox.Checked += (s, e) => events.Add("Checked");
                    checkBox.Unchecked += (s, e) => events.Add("Unchecked");
                    box = checkBox.CheckBox;
                    isChecked = () => checkBox.IsChecked;
                    Show(checkBox);
                    Assert.Contains("Mute on flip", TestTree.ShownTexts(checkBox));
                    label.Text = "Mute when face down";
                    Assert.Contains("Mute when face down", TestTree.ShownTexts(checkBox));
                    break;
                case "CompCtrlAutoSizeCheckBox":
                    CompCtrlAutoSizeCheckBox autoSize = new CompCtrlAutoSizeCheckBox { Text = "Wi-Fi" };
                    autoSize.Checked += (s, e) => events.Add("Checked");
                    autoSize.Unchecked += (s, e) => events.Add("Unchecked");
                    box = autoSize.CheckBox;
                    isChecked = () => autoSize.IsChecked;
                    Show(autoSize);
                    break;
                default:
                    CompCtrlDeleteBox deleteBox = new CompCtrlDeleteBox { Text = "Note 1" };
                    deleteBox.Checked += (s, e) => events.Add("Checked");
                    deleteBox.Unchecked += (s, e) => events.Add("Unchecked");
                    box = deleteBox.DeleteBox;
                    isChecked = () => deleteBox.IsChecked;
                    Show(deleteBox);
                    break;
            }

            // Each tap must add exactly one entry, because the whole list is compared after each
            // tap: Checked with IsChecked true first, then Unchecked with IsChecked false.
            TouchScreen.Tap(box);
            Assert.Equal(new[] { "Checked" }, events);
            Assert.True(isChecked());

            TouchScreen.Tap(box);
            Assert.Equal(new[] { "Checked", "Unchecked" }, events);
            Assert.False(isChecked());
        }

        [Fact]
        public void RadioButtonsOfOneGroupExcludeEachOther()
        {
            // small and large share the group "size"; other sits alone in "volume", so any
            // crossing between groups would show up as a change to other.
            CompCtrlRadioButton small = Radio("Small", "size");
            CompCtrlRadioButton large = Radio("Large", "size");
            CompCtrlRadioButton other = Radio("Loud", "volume");
            Show(small, large, other);
            // Checking other first and then clearing the list means the "volume" group already
            // holds a checked button, and the events from this tap are not counted.
            TouchScreen.Tap(other.RadioButton);
            events.Clear();

            TouchScreen.Tap(small.RadioButton);
            Assert.Equal(new[] { "Small Checked" }, events);

            events.Clear();
            TouchScreen.Tap(large.RadioButton);
            // The two events of one tap are sorted before the compare, so the test does not fix
            // whether the new button's Checked or the old one's Unchecked comes first; sorting
            // puts "Large Checked" ahead of "Small Unchecked".
            Assert.Equal(new[] { "Large Checked", "Small Unchecked" }, events.OrderBy(e => e));
            // After the second tap only small is unchecked; other, in its own group, stays checked
            // from the first tap.
            Assert.Equal(new bool?[] { false, true, true }, new[] { small.IsChecked, large.IsChecked, other.IsChecked });
        }

        [Fact]
        public void ToggleSwitchTapFlipsItAndShowsTheLocalizedOnOff()
        {
            CompCtrlToggleSwitch toggle = new CompCtrlToggleSwitch { Header = "Pocket mode" };
            toggle.Checked += (s, e) => events.Add("Checked");
            toggle.Unchecked += (s, e) => events.Add("Unchecked");
            Show(toggle);
            // Before any tap the switch shows its off text; each tap then flips both IsChecked and
            // the shown On/Off text together.
            Assert.Contains("Off", TestTree.ShownTexts(toggle));

            TouchScreen.Tap(toggle.ToggleSwitch);
            Assert.Equal(new[] { "Checked" }, events);
            Assert.True(toggle.IsChecked);
            Assert.Contains("On", TestTree.ShownTexts(toggle));

            TouchScreen.Tap(toggle.ToggleSwitch);
            Assert.Equal(new[] { "Checked", "Unchecked" }, events);
            Assert.False(toggle.IsChecked);
            Assert.Contains("Off", TestTree.ShownTexts(toggle));
        }

        [Fact]
        public void ToggleSwitchWithoutAStateShowsItsOffText()
        {
            CompCtrlToggleSwitch toggle = new CompCtrlToggleSwitch { Header = "Pocket mode" };
            Show(toggle);
            // The tap turns the switch on first, so setting IsChecked to null afterwards checks
            // that the null state shows the off side rather than keeping the on text.
            TouchScreen.Tap(toggle.ToggleSwitch);

            toggle.IsChecked = null;
            // OnText and OffText change after the state does, so the shown "No" also proves the
            // texts are picked up while the control is already on screen.
            toggle.OnText = "Yes";
            toggle.OffText = "No";

            Assert.Contains("No", TestTree.ShownTexts(toggle));
        }

        // ---- drop-down list ----

        public static IEnumerable<object[]> DropDownLists()
        {
            yield return new object[] { "CompCtrlDropDownList" };
            yield return new object[] { "CompCtrlListBox" };
        }

        [Theory]
        [MemberData(nameof(DropDownLists))]
        public void DropDownListOpensOnATapAndShowsThePickedItem(string kind)
        {
            // Both list kinds are held as a UserControl after setup, since the rest of the test
            // needs only FindName and the tree search; SetListBoxItems takes one item per call,
            // three calls here.
            UserControl list;
            if (kind == "CompCtrlDropDownList")
            {
                CompCtrlDropDownList dropDown = new CompCtrlDropDownList();
                dropDown.SetSubText("Colour");
                dropDown.SetListBoxItems("Red");
                dropDown.SetListBoxItems("Green");
                dropDown.SetListBoxItems("Blue");
                list = dropDown;
            }
            else
            {
                CompCtrlListBox listBox = new CompCtrlListBox();
                listBox.SetSubText("Colour");
                listBox.SetListBoxItems("Red");
                listBox.SetListBoxItems("Green");
                listBox.SetListBoxItems("Blue");
                list = listBox;
            }
            Show(list);
            // Single requires exactly one ListBox inside the control; textBlock1 is the element
            // that shows the current choice.
            ListBox items = TestTree.Find<ListBox>(list).Single();
            TextBlock choice = (TextBlock)list.FindName("textBlock1");

            // Closed, the box is one row high; a tap on it opens the list to all three rows.
            TouchScreen.Tap(choice);
            // Runs the phone's pending work so the list has opened before its Height is read; the
            // expected 3 * 42 - 38 evaluates to 88.
            Phone.DoEvents();
            Assert.Equal(3 * 42 - 38, items.Height);

            // Picks the row whose Content is exactly "Green"; Single throws if no row or more than
            // one row matches.
            TouchScreen.Tap(TestTree.Find<ListBoxItem>(items).Single(i => (string)i.Content == "Green"));
            Phone.DoEvents();

            // A pick closes the list back to a height of 42 and copies the picked text into the
            // choice line.
            Assert.Equal(42, items.Height);
            Assert.Equal("Green", choice.Text);
        }

        // ---- edit box, password box, select button ----

        [Fact]
        public void EditBoxShowsItsHintOnlyWhileEmptyAndUnfocused()
        {
            CompCtrlEditBox edit = new CompCtrlEditBox { Hint = "Search" };
            Button elsewhere = new Button();
            Show(edit, elsewhere);
            // The control holds two TextBoxes, EditBox and the one showing the hint, told apart by
            // excluding EditBox; Single fails if there are more.
            TextBox hint = TestTree.Find<TextBox>(edit).Single(t => t != edit.EditBox);
            Assert.Equal(Visibility.Visible, hint.Visibility);

            // A tap on the hint puts the caret into the edit box.
            TouchScreen.Tap(hint);
            // The hint hides as soon as the edit box has focus, before any text is typed.
            Assert.Equal(Visibility.Collapsed, hint.Visibility);
            TouchScreen.TypeText("a");
            Assert.Equal("a", edit.Text);

            // Focus moves away but the text is "a", so the hint stays hidden.
            TouchScreen.Tap(elsewhere);
            Assert.Equal(Visibility.Collapsed, hint.Visibility);

            TouchScreen.Tap(edit.EditBox);
            // The backspace empties the box while it keeps focus, so the hint stays hidden; it
            // comes back only when focus then leaves an empty box.
            TouchScreen.TypeText("\b");
            Assert.Equal(Visibility.Collapsed, hint.Visibility);
            TouchScreen.Tap(elsewhere);
            Assert.Equal(Visibility.Visible, hint.Visibility);
        }

        [Fact]
        public void EditBoxTypingRaisesTextChanged()
        {
            CompCtrlEditBox edit = new CompCtrlEditBox();
            // The handler reads edit.Text while the event runs, so the expected list shows that
            // Text is already updated when TextChanged is raised.
            edit.TextChanged += (s, e) => events.Add("TextChanged " + edit.Text);
            Show(edit);

            TouchScreen.Tap(edit.EditBox);
            TouchScreen.TypeText("ab");

            // Typing "ab" gives one TextChanged per character, in typing order.
            Assert.Equal(new[] { "TextChanged a", "TextChanged ab" }, events);
        }

        [Fact]
        public void EditBoxTextFollowsATwoWayBinding()
        {
            Label search = new Label { Text = "" };
            CompCtrlEditBox edit = new CompCtrlEditBox { DataContext = search };
            // A two-way binding of the control's Text dependency property to the Label's Text,
            // resolved through the DataContext set above.
            edit.SetBinding(CompCtrlEditBox.TextProperty, new System.Windows.Data.Binding("Text") { Mode = System.Windows.Data.BindingMode.TwoWay });
            Show(edit);

            TouchScreen.Tap(edit.EditBox);
            TouchScreen.TypeText("ab");
            // Typed text reaches the view model through the binding; clearing the view model's
            // Text then flows back the other way into the control.
            Assert.Equal("ab", search.Text);

            search.Text = "";
            Assert.Equal("", edit.Text);
        }

        [Fact]
        public void EditBoxButtonTapRaisesClickAndKeepsTheCaret()
        {
            // Setting ButtonIconSource shows the control's button as an Image; these tests find
            // that button as the only Image in the control.
            CompCtrlEditBox edit = new CompCtrlEditBox { ButtonIconSource = new BitmapImage(new Uri("/Res/Generic/Images/Edit_clear.png", UriKind.Relative)) };
            edit.Click += (s, e) => events.Add("Click");
            Show(edit);
            // The edit box gets focus first, so the step after the click can check that typing
            // still reaches it.
            TouchScreen.Tap(edit.EditBox);

            TouchScreen.Tap(TestTree.Find<Image>(edit).Single());

            Assert.Equal(new[] { "Click" }, events);
            // Typing after the button tap still lands in the box, so the click left the caret
            // there.
            TouchScreen.TypeText("a");
            Assert.Equal("a", edit.Text);
        }

        [Fact]
        public void EditBoxDisabledButtonRaisesNoClick()
        {
            CompCtrlEditBox edit = new CompCtrlEditBox { ButtonIconSource = new BitmapImage(new Uri("/Res/Generic/Images/Edit_clear.png", UriKind.Relative)) };
            edit.Click += (s, e) => events.Add("Click");
            // The button is disabled before the control is shown; the tap on its image must then
            // raise no Click at all.
            edit.IsButtonEnabled = false;
            Show(edit);

            TouchScreen.Tap(TestTree.Find<Image>(edit).Single());

            Assert.Empty(events);
        }

        [Fact]
        public void PasswordBoxTypingRaisesPasswordChanged()
        {
            CompCtrlPasswordBox password = new CompCtrlPasswordBox();
            // As with the edit box, the handler reads Password during the event, so each entry
            // shows the password up to that character.
            password.PasswordChanged += (s, e) => events.Add("PasswordChanged " + password.Password);
            Show(password);

            // Single requires exactly one PasswordBox in the control; the tap gives it focus for
            // the typing.
            TouchScreen.Tap(TestTree.Find<PasswordBox>(password).Single());
            TouchScreen.TypeText("pw");

            Assert.Equal(new[] { "PasswordChanged p", "PasswordChanged pw" }, events);
        }

        [Fact]
        public void SelectButtonTapRaisesClick()
        {
            CompCtrlSelectButton select = new CompCtrlSelectButton { Text = "Ringtone", SubText = "Default" };
            select.Click += (s, e) => events.Add("Click");
            Show(select);

            // The tap goes to the inner SelectButton, and the control must relay it as exactly one
            // Click of its own.
            TouchScreen.Tap(select.SelectButton);

            Assert.Equal(new[] { "Click" }, events);
        }

        // ---- text and display controls ----

        [Fact]
        public void TextControlHighlightsTheGivenRegionInTheAccentColour()
        {
            CompCtrlText text = new CompCtrlText { Text = "Main Street" };
            Show(text);

            // The region is set after Show, so the control must re-split a line already shown.
            // With BeginIndex 3 and Length 4 on "Main Street", characters 0-2 give "Mai", 3-6 give
            // "n St" and 7-10 give "reet".
            text.TextHighlight = new HighlightRegion(3, 4);

            // Finds the one TextBlock whose Text equals the full string, which is the line split
            // into Runs.
            TextBlock line = TestTree.Find<TextBlock>(text).Single(t => t.Text == "Main Street");
            Run[] runs = line.Inlines.Cast<Run>().ToArray();
            Assert.Equal(new[] { "Mai", "n St", "reet" }, runs.Select(r => r.Text));
            Brush accent = (Brush)Application.Current.Resources["PhoneAccentBrush"];
            // Only the middle Run takes the PhoneAccentBrush from the application resources; the
            // other two have no Foreground of their own.
            Assert.Equal(new[] { null, accent, null }, runs.Select(r => r.Foreground));
        }

        [Fact]
        public void TextControlHighlightRemovedKeepsTheText()
        {
            // The highlight is given in the initializer, before Show, and removed after it.
            CompCtrlText text = new CompCtrlText { Text = "Main Street", TextHighlight = new HighlightRegion(3, 4) };
            Show(text);

            text.TextHighlight = null;

            // Assert.Single requires the line to be back to one Run holding the whole text, with
            // no Foreground set.
            Run run = Assert.Single(TestTree.Find<TextBlock>(text).Single(t => t.Inlines.Count > 0).Inlines.Cast<Run>());
            Assert.Equal("Main Street", run.Text);
            Assert.Null(run.Foreground);
        }

        [Fact]
        public void DisplayControlsShowWhatTheyWereGiven()
        {
            BitmapImage icon = new BitmapImage(new Uri("/Res/Generic/Images/Edit_clear.png", UriKind.Relative));
            CompCtrlDivider divider = new CompCtrlDivider { Text = "Sound" };
            CompCtrlStatement statement = new CompCtrlStatement { Text = "Turn the phone over to mute it." };
            CompCtrlNewsItem news = new CompCtrlNewsItem { Title = "Update", Icon = icon, Summary = "Version 2 is out.", Publish = "2011-05-01" };
            CompCtrlNoteItem note = new CompCtrlNoteItem { Title = "Shopping", Icon = icon, Publish = "2011-05-02" };
            Show(divider, statement, news, note);

            // ShownTexts is compared as a whole sequence, so each control must show exactly these
            // texts in this order and nothing else; the note item has no Summary, so it shows two
            // texts.
            Assert.Equal(new[] { "Sound" }, TestTree.ShownTexts(divider));
            Assert.Equal(new[] { "Turn the phone over to mute it." }, TestTree.ShownTexts(statement));
            Assert.Equal(new[] { "Update", "Version 2 is out.", "2011-05-01" }, TestTree.ShownTexts(news));
            Assert.Equal(new[] { "Shopping", "2011-05-02" }, TestTree.ShownTexts(note));
            // Only images TestTree counts as shown are checked, and each item must show exactly
            // one, holding the icon it was given.
            Assert.Equal(new ImageSource[] { icon }, TestTree.Find<Image>(news).Where(TestTree.IsShown).Select(i => i.Source));
            Assert.Equal(new ImageSource[] { icon }, TestTree.Find<Image>(note).Where(TestTree.IsShown).Select(i => i.Source));
        }

        // ---- orientation ----

        public static IEnumerable<object[]> OrientedControls()
        {
            // Keeps the subclasses of CompCtrlBase that declare PageOrientation themselves, found
            // by comparing DeclaringType with the type; subclasses that only inherit it are
            // skipped. Only the short Name is yielded, and the theory rebuilds the full name from
            // it.
            foreach (Type type in typeof(CompCtrlBase).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(CompCtrlBase)) && type.GetProperty("PageOrientation").DeclaringType == type)
                {
                    yield return new object[] { type.Name };
                }
            }
        }

        [Theory]
        [MemberData(nameof(OrientedControls))]
        public void PageOrientationMovesTheControlToThatOrientationsState(string kind)
        {
            // Prefixing the namespace means only kinds in BRARIBEX.Common.Controls resolve;
            // Activator.CreateInstance needs a public parameterless constructor on each found
            // type.
            CompCtrlBase control = (CompCtrlBase)Activator.CreateInstance(typeof(CompCtrlBase).Assembly.GetType("BRARIBEX.Common.Controls." + kind));
            Show(control);

            control.PageOrientation = PageOrientation.LandscapeLeft;

            // Reads the first visual state group on the control's Content root, which must be a
            // FrameworkElement; the expected state name is the enum name LandscapeLeft.
            VisualStateGroup group = (VisualStateGroup)VisualStateManager.GetVisualStateGroups((FrameworkElement)control.Content)[0];
            Assert.Equal("LandscapeLeft", group.CurrentState.Name);
        }

        [Fact]
        public void CheckBoxOfOneLineKeepsItsSecondLineInPlaceOnRotation()
        {
            CompCtrlCheckBox checkBox = new CompCtrlCheckBox { Text = "Mute on flip", SubText = "Also during calls" };
            Show(checkBox);
            // CustomHeight is set once the control is shown. After the rotation, Height must still
            // be that 100 and the sub-text panel's Canvas top must be 49.
            checkBox.CustomHeight = 100;

            checkBox.PageOrientation = PageOrientation.LandscapeLeft;

            Assert.Equal(49, Canvas.GetTop((UIElement)checkBox.FindName("subTextStackPanel")));
            Assert.Equal(100, checkBox.Height);
        }

        // ---- page state ----

        [Fact]
        public void PageStateSavedComesBackEqualOnRestore()
        {
            // One field of each kind the serializers take, with edge values such as a negative int
            // and long.MaxValue. The Icon is given by a relative Uri so it can be compared by its
            // OriginalString after the round trip.
            StateModel saved = new StateModel
            {
                Flag = true, Count = -7, Offset = 3.5, Name = "Main Street", Ticks = long.MaxValue,
                Region = new HighlightRegion(3, 4), Icon = new BitmapImage(new Uri("/Res/a.png", UriKind.Relative)),
            };
            Assert.True(saved.SavePageState());

            // A fresh instance has default fields, so every matched value must come from the saved
            // file, which it finds through the same fixed path.
            StateModel restored = new StateModel();
            Assert.True(restored.RestorePageState());

            // The fields and the region's two parts are flattened into one array per side, so a
            // single compare checks all values in order.
            Assert.Equal(
                new object[] { true, -7, 3.5, "Main Street", long.MaxValue, 3, 4, "/Res/a.png" },
                new object[] { restored.Flag, restored.Count, restored.Offset, restored.Name, restored.Ticks,
                    restored.Region.BeginIndex, restored.Region.Length, ((BitmapImage)restored.Icon).UriSource.OriginalString });
            // A state is restored once.
            Assert.False(new StateModel().RestorePageState());
        }

        [Fact]
        public void PageStateUnderTheLimitIsKeptAndOverItIsNot()
        {
            // 512 * 1024 gives a string of 524,288 characters; the save must refuse it and return
            // false.
            StateModel saved = new StateModel { Name = new string('x', 512 * 1024) };

            Assert.False(saved.SavePageState());
            // After a refused save there is no state to restore.
            Assert.False(new StateModel().RestorePageState());

            // 64 characters fewer, 524,224, must fit, so the two lengths bracket the size the page
            // state may take.
            StateModel under = new StateModel { Name = new string('x', 512 * 1024 - 64) };
            Assert.True(under.SavePageState());
            StateModel restored = new StateModel();
            Assert.True(restored.RestorePageState());
            Assert.Equal(under.Name, restored.Name);
        }

        /// <summary>The caller's view model of a check box's label.</summary>
        private class Label : GalaSoft.MvvmLight.ObservableObject
        {
            private string text;

            /// <summary>
            /// MvvmLight's Set stores the value and raises PropertyChanged only when it differs
            /// from the current one, which is what the bound check box follows.
            /// </summary>
            public string Text
            {
                get { return text; }
                set { Set(ref text, value); }
            }
        }

        /// <summary>A view model that keeps one value of each kind the serializers take.</summary>
        private class StateModel : PageViewModelBase
        {
            public bool Flag;
            public int Count;
            public double Offset;
            public string Name;
            public long Ticks;
            public HighlightRegion Region;
            public ImageSource Icon;

            /// <summary>
            /// Every StateModel uses the same file under PAGE_STATE_FILES_DIRECTORY, which is how a
            /// new instance restores what another one saved.
            /// </summary>
            public StateModel()
                : base(PageStateManager.PAGE_STATE_FILES_DIRECTORY + "\\TESTPAGE.dat")
            {
            }

            protected override void InitProperty()
            {
            }

            /// <summary>
            /// The values are written in a fixed order with no names, and OnRestorePageState reads
            /// them back in that order. A field added here needs the matching read at the same
            /// place there.
            /// </summary>
            protected override void OnSavePageState(PrimitiveSerializer serializer)
            {
                serializer.Serialize(Flag);
                serializer.Serialize(Count);
                serializer.Serialize(Offset);
                serializer.Serialize(Name);
                serializer.Serialize(Ticks);
                serializer.Serialize(Region);
                serializer.Serialize(Icon);
            }

            /// <summary>
            /// Each Deserialize call reads the next value written by OnSavePageState, so the order
            /// and types of these calls must mirror the writes exactly.
            /// </summary>
            protected override void OnRestorePageState(PrimitiveDeserializer deserializer)
            {
                Flag = deserializer.DeserializeBoolean();
                Count = deserializer.DeserializeInt();
                Offset = deserializer.DeserializeDouble();
                Name = deserializer.DeserializeString();
                Ticks = deserializer.DeserializeLong();
                Region = deserializer.DeserializeHighlightRegion();
                Icon = deserializer.DeserializeImageSource();
            }
        }

        // ---- the screen ----

        private CompCtrlRadioButton Radio(string text, string group)
        {
            // The button text prefixes each event entry, so tests with several buttons can tell
            // which one was checked or unchecked.
            CompCtrlRadioButton radio = new CompCtrlRadioButton { Text = text, GroupName = group };
            radio.Checked += (s, e) => events.Add(text + " Checked");
            radio.Unchecked += (s, e) => events.Add(text + " Unchecked");
            return radio;
        }

        /// <summary>Shows the controls one under another on the phone's screen.</summary>
        private static void Show(params UIElement[] controls)
        {
            // A new StackPanel on every call; since an element can have only one parent in the
            // visual tree, each control may be passed to Show only once.
            StackPanel screen = new StackPanel();
            foreach (UIElement control in controls)
            {
                screen.Children.Add(control);
            }
            TestTree.Show(screen);
        }
    }
}
