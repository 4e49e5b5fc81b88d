/*
 * Caps the length of an Entry's text by listening to TextChanged while the behavior is attached
 * and trimming any text longer than MaxLength.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace M.Common
{
    //Forcing Input length on Entry

    //https://developer.xamarin.com/guides/xamarin-forms/enhanced-user-experience/behaviors/reusable/
    //http://stackoverflow.com/questions/26653713/how-to-make-a-xamarin-forms-entry-field-uneditable-when-value-is-greater-than-n/34153795#34153795
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 0 when unset, so any non-blank text would be trimmed all the way to empty.
        /// </summary>
        public int MaxLength { get; set; }


        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;

        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribing mirrors the subscription in OnAttachedTo, so a detached Entry no
            // longer holds a reference to this handler.
            bindable.TextChanged -= OnEntryTextChanged;
        }
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {

            var entry = (Entry)sender;

            // Blank or whitespace-only text is never trimmed, even past MaxLength.
            if (!string.IsNullOrWhiteSpace(entry.Text) && entry.Text.Length > MaxLength)
            {
                var entryText = entry.Text;
                // Only the last character is dropped. Assigning Text raises TextChanged again, so
                // pasted overflow is cut one character per round: with MaxLength 4, "123456"
                // becomes "12345" and then "1234".
                entryText = entryText.Remove(entryText.Length - 1);
                entry.Text = entryText;
            }

        }
    }
}
