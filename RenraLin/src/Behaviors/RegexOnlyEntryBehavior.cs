using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RenraLin.Behaviors
{
    /// <summary>
    /// Rejects any edit whose resulting text does not match Pattern by reverting to the previous
    /// text, or clearing it when that does not match either.
    /// </summary>
    public class RegexOnlyEntryBehavior : Behavior<Entry>
    {
        private Regex _regex;

        public string Pattern { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += TextChanged_Handler;
            // Pattern must be set before attaching; it is compiled once and later changes are
            // ignored.
            _regex = new Regex(Pattern);
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= TextChanged_Handler;
            _regex = null;
            base.OnDetachingFrom(bindable);
        }

        protected virtual void TextChanged_Handler(object sender, TextChangedEventArgs e)
        {
            // A cleared text is let through, so the revert ends there.
            if (e.NewTextValue != null && !_regex.IsMatch(e.NewTextValue))
                ((Entry)sender).Text = e.OldTextValue != null && _regex.IsMatch(e.OldTextValue) ? e.OldTextValue : null;
        }
    }
}
