// Stands in for dotMorten.Xamarin.Forms' AutoSuggestBox: a text box with a list of suggestions
// (ItemsSource, each shown by its ToString()). Every change of Text raises TextChanged with its
// reason: a set from code is ProgrammaticChange; the device types and picks through
//   SendTextTyped(string)          the user typed: Text changes with reason UserInput;
//   SendSuggestionChosen(object)   the user picked a suggestion: Text becomes its ToString(),
//                                  reason SuggestionChosen.
// Both set TextProperty as a platform renderer does, so a TwoWay binding on Text carries the user's
// text back and a OneWay binding stays in place.
using System;
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    public class AutoSuggestBox : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoSuggestBox), "", BindingMode.OneWay, propertyChanged: OnTextPropertyChanged);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AutoSuggestBox), null);

        AutoSuggestionBoxTextChangeReason _reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;

        public void SendTextTyped(string text) => SetText(text, AutoSuggestionBoxTextChangeReason.UserInput);

        public void SendSuggestionChosen(object item) => SetText(item?.ToString(), AutoSuggestionBoxTextChangeReason.SuggestionChosen);

        void SetText(string text, AutoSuggestionBoxTextChangeReason reason)
        {
            _reason = reason;
            try { ((IElementController)this).SetValueFromRenderer(TextProperty, text); }
            finally { _reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange; }
        }

        static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var box = (AutoSuggestBox)bindable;
            box.TextChanged?.Invoke(box, new AutoSuggestBoxTextChangedEventArgs(box._reason));
        }
    }

    public enum AutoSuggestionBoxTextChangeReason { UserInput, ProgrammaticChange, SuggestionChosen }

    public sealed class AutoSuggestBoxTextChangedEventArgs : EventArgs
    {
        internal AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason) { Reason = reason; }

        public AutoSuggestionBoxTextChangeReason Reason { get; }
    }
}
