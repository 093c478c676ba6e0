using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BRARIBEX.Common.Controls;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;

// Shows a SelectPage bound to a small view model on the app's page, taps the third row on the
// touch screen and prints the index the view model was handed.
new Application();
Lifetime.Launch();

Ringtones model = new Ringtones();
SelectPage page = new SelectPage();
page.DataContext = model;
page.SetBinding(SelectPage.AppNameProperty, new Binding("AppName"));
page.SetBinding(SelectPage.TitleProperty, new Binding("Title"));
page.SetBinding(SelectPage.ItemsProperty, new Binding("Items"));
page.SetBinding(SelectPage.SelectedIndexProperty, new Binding("SelectedIndex"));
page.Selected += (s, e) => model.Selected.Execute(e);

Application.Current.RootVisual = new PhoneApplicationPage { Content = page };
Phone.DoEvents();

ListBoxItem row = Rows(page)[2];
Console.WriteLine("Tap: {0}", ((SelectPageItemContext)row.DataContext).Text);
TouchScreen.Tap(row);
Console.WriteLine("Selected index: {0}", model.SelectedIndex);

// The list's rows as the screen shows them, top first.
static List<ListBoxItem> Rows(DependencyObject root)
{
    List<ListBoxItem> rows = new List<ListBoxItem>();
    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
    {
        DependencyObject child = VisualTreeHelper.GetChild(root, i);
        if (child is ListBoxItem)
        {
            rows.Add((ListBoxItem)child);
        }
        rows.AddRange(Rows(child));
    }
    return rows;
}

/// <summary>The caller's view model: a few ringtones to pick from.</summary>
class Ringtones : SelectPageViewModel
{
    public Ringtones()
    {
        AppName = "Attentive";
        Title = "Ringtone";
        Items = new[] { "Chimes", "Bells", "Harp", "Marimba" }.Select(t => new SelectPageItemContext(t)).ToList();
    }
}
