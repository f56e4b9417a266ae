// Stand-in for the SegmentedControl.FormsPlugin view, which no registry here serves: a
// Xamarin.Forms view holding its options; selecting a segment raises ValueChanged.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class ValueChangedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), "");

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    [ContentProperty(nameof(Children))]
    public class SegmentedControl : View
    {
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((SegmentedControl)bindable).ValueChanged?.Invoke(bindable, new ValueChangedEventArgs { NewValue = (int)newValue }));

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public int SelectedSegment
        {
            get { return (int)GetValue(SelectedSegmentProperty); }
            set { SetValue(SelectedSegmentProperty, value); }
        }

        /// <summary>
        /// Plain properties here, so bindings to them have no effect; the plugin makes them
        /// bindable.
        /// </summary>
        public Color TintColor { get; set; }

        public Color SelectedTextColor { get; set; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }
}
