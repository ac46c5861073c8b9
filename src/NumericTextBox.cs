/*
 * Provides a TextBox that accepts only invariant-format numbers (digits, a leading or exponent
 * sign, one decimal point, one exponent) and checks them against MinValue, MaxValue and Step.
 * PreviewKeyDown filters and translates keys and inserts most characters itself, PreviewTextInput
 * blocks any other characters, and a paste is checked as a whole resulting text. Up, Down, the
 * page keys and the mouse wheel step the digit left of the caret through IncrementDecimal, and
 * UpDownTimeBuffer delays the binding update when steps come quickly. ValidateValue is the single
 * check; it rewrites Text, records _lastGoodValue and pushes to the binding source. Input handlers
 * set _isUserInput before the TextChanged their edit raises, and _incDecCaretPos tells TextChanged
 * where to put the caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Globalization;

namespace EvmeVia.WpfTools
{
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Time of the last step that was validated at once; steps within UpDownTimeBuffer
        /// milliseconds of it are delayed. MinValue makes the first step always take the immediate
        /// path.
        /// </summary>
        DateTime _upDownLastTime = DateTime.MinValue;
        /// <summary>
        /// True while a delayed update is pending, so quick steps schedule only one; the immediate
        /// path clears it, which makes a pending SignalNewValueAsync do nothing.
        /// </summary>
        bool _upDownWaiting = false;

        public double MaxValue { get { return (double)GetValue(MaxValueProperty); } set { SetValue(MaxValueProperty, value); } }
        public double MinValue { get { return (double)GetValue(MinValueProperty); } set { SetValue(MinValueProperty, value); } }
        public double Step { get { return (double)GetValue(StepProperty); } set { SetValue(StepProperty, value); } }
        /// <summary>
        /// Milliseconds; with the default 0 no step is ever inside the buffer, so every step
        /// validates and pushes at once.
        /// </summary>
        public int UpDownTimeBuffer { get { return (int)GetValue(UpDownTimeBufferProperty); } set { SetValue(UpDownTimeBufferProperty, value); } }
        /// <summary>
        /// When true, ValidateValue treats any text containing '.' as not a number and
        /// PreviewKeyDown rejects the decimal-point and comma keys.
        /// </summary>
        public bool AllowNoDecimalSeparator { get { return (bool)GetValue(AllowNoDecimalSeparatorProperty); } set { SetValue(AllowNoDecimalSeparatorProperty, value); } }
        /// <summary>
        /// When true, text containing 'E' or 'e' is not a number and the E key is rejected.
        /// </summary>
        public bool AllowNoExponential { get { return (bool)GetValue(AllowNoExponentialProperty); } set { SetValue(AllowNoExponentialProperty, value); } }
        /// <summary>
        /// When false, a value that parses as NaN counts as out of bounds.
        /// </summary>
        public bool AllowShowNaN { get { return (bool)GetValue(AllowShowNaNProperty); } set { SetValue(AllowShowNaNProperty, value); } }
        /// <summary>
        /// When true, Tab validates and pushes even if Text still equals _lastGoodValue.
        /// </summary>
        public bool UpdateOnTabIfSameValue { get { return (bool)GetValue(UpdateOnTabIfSameValueProperty); } set { SetValue(UpdateOnTabIfSameValueProperty, value); } }
        /// <summary>
        /// Brush shown as Background for 200 ms after invalid or out-of-bounds text.
        /// </summary>
        public Brush InvalidValueBackground { get { return (Brush)GetValue(InvalidValueBackgroundProperty); } set { SetValue(InvalidValueBackgroundProperty, value); } }

        /// <summary>
        /// Decides what ValidateValue does with a number outside the bounds: Ignore restores
        /// _lastGoodValue, Coerce writes MaxValue or MinValue.
        /// </summary>
        public OutOfBoundsActions OutOfBoundsAction { get { return (OutOfBoundsActions)GetValue(OutOfBoundsActionProperty); } set { SetValue(OutOfBoundsActionProperty, value); } }
        public string FallbackValue
        {
            get
            {
                return (string)GetValue(FallbackValueProperty);
            }
            set
            {
                // Assigned only if it passes ValidateValue, which, with its default updateBinding,
                // also pushes valid text to the source; an empty value makes ValidateValue check
                // the current Text instead.
                if (ValidateValue(value))
                {
                    _lastGoodValue = value;
                    SetValue(FallbackValueProperty, value);
                }
            }
        }

        /// <summary>
        /// Metadata defaults are 0, but the constructor sets MinValue and MaxValue to the double
        /// extremes, which ValidateValue reads as having no bound.
        /// </summary>
        public static DependencyProperty MaxValueProperty { get; private set; } =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));

        public static DependencyProperty MinValueProperty { get; private set; } =
            DependencyProperty.Register("MinValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));

        public static DependencyProperty StepProperty { get; private set; } =
            DependencyProperty.Register("Step", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));

        public static DependencyProperty UpDownTimeBufferProperty { get; private set; } =
            DependencyProperty.Register("UpDownTimeBuffer", typeof(int), typeof(NumericTextBox), new PropertyMetadata(0));

        public static DependencyProperty AllowNoDecimalSeparatorProperty { get; private set; } =
            DependencyProperty.Register("AllowNoDecimalSeparator", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));

        public static DependencyProperty AllowNoExponentialProperty { get; private set; } =
            DependencyProperty.Register("AllowNoExponential", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));

        public static DependencyProperty AllowShowNaNProperty { get; private set; } =
            DependencyProperty.Register("AllowShowNaN", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));

        public static DependencyProperty UpdateOnTabIfSameValueProperty { get; private set; } =
            DependencyProperty.Register("UpdateOnTabIfSameValue", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(false));

        public static DependencyProperty InvalidValueBackgroundProperty { get; private set; } =
            DependencyProperty.Register("InvalidValueBackground", typeof(Brush), typeof(NumericTextBox), new PropertyMetadata(null));

        public static DependencyProperty OutOfBoundsActionProperty { get; private set; } =
            DependencyProperty.Register("OutOfBoundsAction", typeof(OutOfBoundsActions), typeof(NumericTextBox), new PropertyMetadata(OutOfBoundsActions.Ignore));

        public static DependencyProperty FallbackValueProperty { get; private set; } =
            DependencyProperty.Register("FallbackValue", typeof(string), typeof(NumericTextBox), new PropertyMetadata(null));

        public enum OutOfBoundsActions { Ignore, Coerce }

        /// <summary>
        /// Digits used by ValidateValue and IncrementDecimal to spot digit positions when building
        /// format strings.
        /// </summary>
        string _numerics = "0123456789";
        /// <summary>
        /// Characters PreviewTextInput lets through; PreviewKeyDown also rejects any translated key
        /// whose character is not here.
        /// </summary>
        string _goodKeys = "0123456789Ee,.-";
        /// <summary>
        /// Characters allowed once in the text; PreviewKeyDown looks for them in upper-cased text,
        /// so an existing 'e' also blocks a new 'E'.
        /// </summary>
        string _singleKeys = "E,.";

        /// <summary>
        /// Parallel to _changeTo by index: 'e' becomes 'E' and ',' becomes '.', so typed text uses
        /// only 'E' and '.'.
        /// </summary>
        string _changeFrom = "e,";
        string _changeTo = "E.";

        /// <summary>
        /// Key enum names matched by index to _translateTo, so both arrays must keep the same
        /// length and order; top-row and numpad digits map to the same characters.
        /// </summary>
        string[] _translateFrom = new string[] { "E", "e", "OemComma", "OemPeriod", "Decimal", "OemMinus", "Subtract",
            "D0", "D1", "D2", "D3", "D4", "D5", "D6", "D7", "D8", "D9",
            "NumPad0", "NumPad1", "NumPad2", "NumPad3", "NumPad4", "NumPad5", "NumPad6", "NumPad7", "NumPad8", "NumPad9" };
        char[] _translateTo = new char[] { 'e', 'e', ',', '.', '.', '-', '-',
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};

        /// <summary>
        /// Last text that passed ValidateValue in full, with commas already turned to points;
        /// restored on Escape, on invalid text and, under Ignore, on out-of-bounds values. Starts
        /// empty.
        /// </summary>
        string _lastGoodValue = "";

        /// <summary>
        /// Set by the key, text and paste handlers so the TextChanged their edit raises skips the
        /// equal-value rewrite; TextChanged clears it again.
        /// </summary>
        bool _isUserInput = false;
        /// <summary>
        /// True only inside SetCurrentValueWithoutTextChangedHandling; it makes
        /// ShouldSetNewValueForBinding return false, so the TextChanged raised by that restore does
        /// not push to the source.
        /// </summary>
        bool _isSettingValue = false;

        /// <summary>
        /// Caret index TextChanged applies after any change that adds text, clipped to the text
        /// length.
        /// </summary>
        int _incDecCaretPos = 0;

        public NumericTextBox() : base()
        {
            PreviewKeyDown += NumericTextBox_PreviewKeyDown;
            LostFocus += NumericTextBox_LostFocus;
            GotFocus += NumericTextBox_GotFocus;
            TextChanged += NumericTextBox_TextChanged;
            MouseWheel += NumericTextBox_MouseWheel;

            PreviewTextInput += NumericTextBox_PreviewTextInput;
            // Pasting goes through the DataObject pasting event so the whole resulting text can be
            // checked before it is inserted.
            DataObject.AddPastingHandler(this, this.NumericTextBox_OnPaste);

            InvalidValueBackground = Brushes.Red;
            _upDownLastTime = DateTime.MinValue;

            // The double extremes mean no bound; ValidateValue only rounds and applies a bound
            // that differs from them.
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;
            Step = 0;
            AllowNoDecimalSeparator = false;
            AllowNoExponential = false;
            TextAlignment = TextAlignment.Center;
        }

        /// <summary>
        /// Works only while the box holds keyboard focus, so scrolling over an unfocused box still
        /// reaches its parents.
        /// </summary>
        private void NumericTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
                return;

            // One wheel notch of 120 gives 1, so the digit left of the caret moves by one place
            // unit; -240 gives -2, and a fine delta of 40 rounds to 0 and changes nothing, but the
            // event is still marked handled.
            double changeValue = Math.Round(e.Delta / (double)Mouse.MouseWheelDeltaForOneLine);
            if (changeValue != 0)
                IncrementDecimal(changeValue);
            e.Handled = true;
        }
        private void NumericTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            CaretIndex = Text.Length;
        }

        /// <summary>
        /// Rejects the whole composition if any character is outside _goodKeys.
        /// </summary>
        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            _isUserInput = true;
            string text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char textChar = text[i];
                if (!_goodKeys.Contains(textChar.ToString()))
                {
                    e.Handled = true;
                    break;
                }
            }
        }

		private void NumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Without keyboard focus the change came from code or a binding, so it is validated at
            // once, pushing only when the binding's trigger allows.
            if (!HasEffectiveKeyboardFocus)
            {
                _isUserInput = false;                
                ValidateValue(Text, ShouldSetNewValueForBinding(false));
            }

            try
            {
                // A programmatic text with the same value as _lastGoodValue is put back to the
                // last good spelling, so a source sending "1" does not replace a shown "1.00".
                // Parse failures, including an empty _lastGoodValue, are ignored by the catch.
                if (!_isUserInput && !string.IsNullOrWhiteSpace(Text) && double.Parse(_lastGoodValue, CultureInfo.InvariantCulture) == double.Parse(Text, CultureInfo.InvariantCulture))
                {
                    SetCurrentValue(TextBox.TextProperty, _lastGoodValue);
                    e.Handled = true;
                }
            }
            catch { }

            // A single change that only removes characters, such as Backspace, keeps the caret
            // where the TextBox put it; any other change moves it to _incDecCaretPos.
            bool doUpdateCaret = true;
            if (e.Changes.Count == 1)
            {
                var change = e.Changes.FirstOrDefault();
                if (change.AddedLength == 0 && change.RemovedLength > 0)
                    doUpdateCaret = false;
            }

            if(doUpdateCaret)
            {
                CaretIndex = Math.Min(Text.Length, _incDecCaretPos);
            }
            _isUserInput = false;
        }

		/// <summary>
		/// Only acts when the text differs from the last good value and a binding exists. An
		/// Explicit trigger keeps the text; LostFocus and PropertyChanged triggers validate and
		/// push, replacing invalid text; the Default trigger and the rest restore _lastGoodValue
		/// without pushing.
		/// </summary>
		private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            _isUserInput = false;

            if (Text != _lastGoodValue)
            {
                var bindingExpression = GetBindingExpression(TextProperty);
                if (bindingExpression == null)
                    return;
                var mode = bindingExpression.ParentBinding.UpdateSourceTrigger;
                if (mode == UpdateSourceTrigger.Explicit)
                {
                    return;
                }

                if (mode == UpdateSourceTrigger.Default)
                {
                    SetCurrentValueWithoutTextChangedHandling();
                }
                else if (mode == UpdateSourceTrigger.LostFocus)
                {
                    ValidateValue("", true);
                }
                else if (mode == UpdateSourceTrigger.PropertyChanged)
                {
                    ValidateValue("", true);
                }
                else
                {
                    SetCurrentValueWithoutTextChangedHandling();
                }
            }
        }

        /// <summary>
        /// The paste command is cancelled in every case; a valid result is written by this handler
        /// itself, and an invalid one may already have been rewritten by ValidateValue like any
        /// other invalid text.
        /// </summary>
        private void NumericTextBox_OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            _isUserInput = true;

            string selectedText = SelectedText;
            int selectedTextIndex = -1;

            var isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText)

                e.CancelCommand();

            else
            {
                string pastedText = e.SourceDataObject.GetData(DataFormats.Text) as string;

                string finalText;

                // A non-empty selection is replaced; otherwise the pasted text is inserted at the
                // caret.
                if (selectedText != "")
                    selectedTextIndex = SelectionStart;
                if (selectedTextIndex != -1)
                    finalText = Text.Substring(0, selectedTextIndex) + pastedText + Text.Substring(selectedTextIndex + selectedText.Length);
                else
                {
                    finalText = Text.Substring(0, CaretIndex) + pastedText + Text.Substring(CaretIndex);
                }

                bool isValid = ValidateValue(finalText, ShouldSetNewValueForBinding(false));
                if (!isValid)
                {
                    e.CancelCommand();
                }
                else
                {
                    finalText = finalText.Replace(',', '.');
                    // TextChanged puts the caret here, after the pasted text.
                    _incDecCaretPos = (selectedTextIndex != -1 ? selectedTextIndex : CaretIndex) + pastedText.Length;
                    SetCurrentValue(TextBox.TextProperty, finalText);
                    e.CancelCommand();
                }
            }
        }

        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
            _isUserInput = true;
            // The Key enum name, such as "D5", "NumPad3" or "OemComma"; single-letter names are
            // letter keys.
            string key = e.Key.ToString();

            // Ignore combination CTRL + ...
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                e.Handled = false;
                return;
            }            
            
            // Ignore combination SHIFT + Left|Right
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right))
                {
                    return;
                }
            }

            // Ignore combination ALT + ...
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                e.Handled = false;
                return;
            }

            // Ignore keys F* F1, F2, F3 and etc.
            int fIndex = -1;
            // Names F1 and up pass untouched; the letter key F fails the parse and is later
            // rejected as a character.
            if (key[0] == 'F' && int.TryParse(key.Substring(1), out fIndex) && fIndex > 0)
            {
                return;
            }

            // Return validates the current text and pushes it, unless the binding trigger is
            // Explicit or LostFocus; the key is not handled, so it still reaches the TextBox.
            if(key == "Return" && ShouldSetNewValueForBinding(false))
            {
                _incDecCaretPos = CaretIndex;
                ValidateValue("", true);
            }

            // Tab also pushes under a LostFocus trigger, since it passes true; the key is not
            // handled, so focus still moves.
            if (key == "Tab" && ShouldSetNewValueForBinding(true))
            {
                if (UpdateOnTabIfSameValue || Text != _lastGoodValue)
                {
                    _incDecCaretPos = CaretIndex;
                    ValidateValue("", true);
                }
            }

                // Marked handled so the caret does not move; the digit left of it is stepped
                // instead.
                if (key == "Up" || key == "Down" || key == "Next" || key == "PageUp")
            {
                NumericTextBox_IncrementDecimalOnKeyDown(sender, e);
                e.Handled = true;
                return;
            }
            else if (key == "Escape")
            {
                // Restores the last good text without validating or pushing.
                Text = _lastGoodValue;
                e.Handled = true;
                return;
            }

            // Used as the character only for single-letter key names, unless the translation below
            // replaces it.
            char keyChar = key[0];

            bool ignoreKey = false;
            bool tryTranslateKeyChar = false;

            int changeFromIndex = -1;

            for (int i = 0; i < _translateFrom.Length; i++)
            {
                if (key == _translateFrom[i])
                {
                    keyChar = _translateTo[i];
                    tryTranslateKeyChar = true;
                }
            }


            // The E key ends as 'E' with changeFromIndex 0, the comma key as '.' with 1.
            for (int i = 0; i < _changeFrom.Length; i++)
            {
                if (keyChar == _changeFrom[i])
                {
                    keyChar = _changeTo[i];
                    changeFromIndex = i;
                }
            }

            // With Shift held, only E gets through among the character keys; Tab, Home, End and
            // other keys keep their Shift behaviour.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (keyChar != 'E' && (key.Length == 1 | tryTranslateKeyChar))
                    ignoreKey = true;
            }

            // Upper-casing lets the single-key and exponent checks treat 'e' and 'E' alike.
            string fullStringUpper = Text.ToUpperInvariant();

            string lastChar = "";
            string textToCaret = "";

            // With the caret at 0, lastChar and textToCaret stay empty.
            if (fullStringUpper.Length >= CaretIndex && CaretIndex != 0)
            {
                lastChar = fullStringUpper[CaretIndex - 1].ToString();
                textToCaret = fullStringUpper.Substring(0, CaretIndex);
            }

            if (key == "Space")
                ignoreKey = true;

            // Only character keys are checked; Back, Delete, arrows, Home and End skip this and
            // remain unhandled, so the TextBox processes them normally.
            if(key.Length == 1 | tryTranslateKeyChar)
            { 
                int currentIndex = _goodKeys.IndexOf(keyChar);

                foreach (char item in _singleKeys)
                {
                    if (fullStringUpper.IndexOf(item) != -1 && keyChar == item)
                        ignoreKey = true;
                }

                if (keyChar == '.' && AllowNoDecimalSeparator)
                    ignoreKey = true;

                if ((keyChar == 'E' || keyChar == 'e') && AllowNoExponential)
                    ignoreKey = true;

                // A point typed into empty or fully selected text first writes "0", or "0." if the
                // text held a point. For the period key the following text input then adds '.',
                // giving "0." with the caret at 2 from _incDecCaretPos; with "3.5" all selected
                // the single-key rule already rejected the key, so "0." is the result.
                if (keyChar == '.' && !AllowNoDecimalSeparator && (fullStringUpper.Length == 0 || SelectedText.Length == Text.Length))
                {
                    string newText = Text.Contains(".") ? "0." : "0";
                    SetCurrentValue(TextBox.TextProperty, newText);
                    CaretIndex = newText.Length;
                    _incDecCaretPos = 2;
                    tryTranslateKeyChar = false;
                }

                // No point after an exponent, since exponents stay whole.
                if (keyChar == '.' && textToCaret.Contains("E"))
                    ignoreKey = true;

                // A minus is accepted in empty text, at caret 0, or right after an 'E'; at caret 0
                // it also needs MinValue below 0.
                if (keyChar == '-')
                {
                    if (fullStringUpper.Length != 0 && lastChar != "E" && CaretIndex != 0)
                        ignoreKey = true;

                    if (CaretIndex == 0 && MinValue >= 0) // sitas kelia nepatogumu
                        ignoreKey = true;
                }
                // With MaxValue below 0, the first character at caret 0 must be a minus.
                if (keyChar != '-' && MaxValue < 0 && CaretIndex == 0)
                    ignoreKey = true;

                // The exponent is accepted only if the whole current text already parses, so "12"
                // takes it but "" and "-" do not.
                if (keyChar == 'E' && !(double.TryParse(fullStringUpper, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                    ignoreKey = true;

                if (currentIndex == -1)
                {
                    ignoreKey = true;
                }
            }

            if (ignoreKey)
            {
                e.Handled = true;
            }
            else
            {
                // SelectionStart is set after each assignment below because the TextChanged raised
                // by that assignment moves the caret to _incDecCaretPos.
                int caretIndex = SelectionStart;

                // Changed characters are inserted over the selection and the key is handled so the
                // original character never arrives: "12" with the caret at 2 and the E key becomes
                // "12E" with the caret at 3.
                if (changeFromIndex != -1)
                {
                    Text = Text.Remove(caretIndex, SelectionLength).Insert(caretIndex, _changeTo[changeFromIndex].ToString());
                    SelectionStart = caretIndex + 1;
                    e.Handled = true;
                }

                // Translated digits, minus and point are also inserted here and the key handled,
                // which keeps numpad and shifted-layout characters from reaching text input.
                if (tryTranslateKeyChar && changeFromIndex == -1)
                {
                    Text = Text.Remove(caretIndex, SelectionLength).Insert(caretIndex, keyChar.ToString());
                    SelectionStart = caretIndex + 1;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Up and Down step by 1, PageUp and Next by 10, in units of the digit left of the caret.
        /// </summary>
        private void NumericTextBox_IncrementDecimalOnKeyDown(object sender, KeyEventArgs e)
        {
            string key = e.Key.ToString();
            double change = 0;

            if (key == "Up")
                change = 1.0;
            if (key == "PageUp")
                change = 10.0;
            if (key == "Down")
                change = -1.0;
            if (key == "Next")
                change = -10.0;

            if (change != 0)
                IncrementDecimal(change);
        }

        /// <summary>
        /// Restores the last good text while ShouldSetNewValueForBinding reports false, so the
        /// TextChanged raised here validates without pushing.
        /// </summary>
        private void SetCurrentValueWithoutTextChangedHandling()
        {
            _isSettingValue = true;
            SetCurrentValue(TextBox.TextProperty, _lastGoodValue);
            _isSettingValue = false;
        }

        /// <summary>
        /// Returns true only if the text is a number, within bounds and on step; it also rewrites
        /// Text for failures, records _lastGoodValue on success and, when updateBinding is set,
        /// pushes valid text to the source. An empty argument means the current Text, so an empty
        /// Text fails to parse and is restored.
        /// </summary>
        bool ValidateValue(string text = "", bool updateBinding = true)
        {
            int previousCaret = CaretIndex;

            string fullString;
            if (text == "")
            {
                fullString = Text;
            }
            else
            {
                fullString = text;
            }

            double doubleValue = double.NaN;

            bool isNumber = true;
            bool isInBounds = false;
            bool isOnStep = false;
            string formatted = "";

            fullString = fullString.Replace(',', '.');

            if (AllowNoDecimalSeparator && fullString.Contains("."))
                isNumber = false;

            if (AllowNoExponential && (fullString.Contains("E") || fullString.Contains("e")))
                isNumber = false;

            if (isNumber)
                isNumber = double.TryParse(fullString,
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                    | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent
                    , CultureInfo.InvariantCulture, out doubleValue);

            string format = "";

            // The format mirrors the input's digit layout with '0' for each digit, so "12.50"
            // gives "00.00" and "1E3" gives "0E0"; bounds and snapped values are then rounded and
            // written at the same precision.
            for (int i = 0; i < fullString.Length; i++)
            {
                if (fullString[i] == '.')
                    format += ".";
                if (fullString[i] == 'E')
                    format += "E";
                if (fullString[i] == 'e')
                    format += "e";
                if (_numerics.IndexOf(fullString[i].ToString()) != -1)
                    format += "0";
            }

            double userMin = Double.MinValue;
            double userMax = Double.MaxValue;

            // Bounds are rounded to the input's precision before comparing: with MaxValue 9.99 the
            // format of "10" is "00", so the limit becomes 10 and "10" passes.
            if (MaxValue < double.MaxValue)
            {
                isNumber = isNumber ? double.TryParse(MaxValue.ToString(format, CultureInfo.InvariantCulture),
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                    | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent
                    , CultureInfo.InvariantCulture, out userMax) : false;
            }

            if (MinValue > Double.MinValue)
            {
                isNumber = isNumber ? double.TryParse(MinValue.ToString(format, CultureInfo.InvariantCulture),
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                    | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent
                    , CultureInfo.InvariantCulture, out userMin) : false;
            }
            if (isNumber)
            {
                // The && binds first: out of bounds means above or below the rounded limits, or
                // NaN while AllowShowNaN is false.
                if (doubleValue > userMax || doubleValue < userMin || double.IsNaN(doubleValue) && !AllowShowNaN)
                {
                    isInBounds = false;
                }
                else
                {
                    isInBounds = true;
                    if (Step == 0)
                    {
                        isOnStep = true;
                    }
                    else
                    {
                        // Snaps to the nearest multiple of Step counted from MinValue, or from 0
                        // while MinValue is the lowest double, and formats it like the input; the
                        // text is on step only if it matches exactly. With MinValue 0 and Step
                        // 0.5, "1.5" matches, while "1.3" becomes "1.5".
                        double stepOrigin = MinValue > Double.MinValue ? MinValue : 0;
                        double count = Math.Round((doubleValue - stepOrigin) / Step);
                        formatted = (count * Step + stepOrigin).ToString(format, CultureInfo.InvariantCulture);

                        if (formatted == fullString)
                            isOnStep = true;
                    }
                }
            }

            // Only a fully valid text becomes the new last good value; a snapped replacement is
            // recorded by the nested call below instead.
            if (isNumber & isInBounds & isOnStep)
            {
                _lastGoodValue = fullString;
            }
            else
            {   
                // The flash is shown for non-numbers and out-of-bounds values, not for numbers
                // only off step.
                if(!(isNumber & isInBounds)) // invalid input show
                    ShowInvalidInputAsync();

                if (isNumber && !isInBounds)
                {
                    if (OutOfBoundsAction == OutOfBoundsActions.Ignore)
                        SetCurrentValue(TextBox.TextProperty, _lastGoodValue);

                    if (OutOfBoundsAction == OutOfBoundsActions.Coerce)
                    {
                        // Compared with the unrounded MaxValue; anything not above it, a NaN
                        // included, is written as MinValue.
                        if (doubleValue > MaxValue)
                        {
                            SetCurrentValue(TextBox.TextProperty, MaxValue.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            SetCurrentValue(TextBox.TextProperty, MinValue.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                else if (isNumber & isInBounds)
                {
                    if (ValidateValue(formatted, false))
                    {
                        if (updateBinding)
                            SetCurrentValue(TextBox.TextProperty, formatted);
                    }
                    else
                    {
                        if (updateBinding)
                            SetCurrentValue(TextBox.TextProperty, _lastGoodValue);
                    }
                    
                }
                else
                {
                    SetCurrentValue(TextBox.TextProperty, _lastGoodValue);
                }
            }

            // Any rewrite above may shorten the text, so the old caret is clipped to the new
            // length.
            CaretIndex = Math.Min(Text.Length, previousCaret);

            bool isValid = isNumber & isInBounds & isOnStep;

            if (isValid && updateBinding)
            {
                var bindingExpression = GetBindingExpression(TextProperty);
                bindingExpression?.UpdateSource();
            }

            return isValid;
        }

        /// <summary>
        /// Fire-and-forget flash; ClearValue then removes the control's local Background, leaving
        /// whatever a style or default supplies.
        /// </summary>
        async void ShowInvalidInputAsync()
        {
            SetCurrentValue(BackgroundProperty, InvalidValueBackground);
            await Task.Delay(200);
            ClearValue(BackgroundProperty);
        }

        /// <summary>
        /// Steps the digit left of the caret, or the first digit after a leading minus, and leaves
        /// text with an exponent before that digit unchanged. Prefix "12.3" of "12.34" steps by
        /// 0.1: format "#0.0", 12.3 + 0.1 gives "12.4", and the rest "4" makes "12.44".
        /// </summary>
        void IncrementDecimal(double change)
        {
            int digitIndex = CaretIndex;
            int oldCaretIndex = CaretIndex;
            string text = Text;

            if (text.Length == 0)
                return;

            if (digitIndex != 0)
                digitIndex--;

            if (text[digitIndex] == '-')
                digitIndex++;

            if (digitIndex >= text.Length)
                return;

            char digitChar = text[digitIndex];
            int magnitudeShift = 0;

            bool isDigit = Int32.TryParse(digitChar.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out _);
            if (isDigit)
            {
                string prefix = text.Substring(0, digitIndex + 1);

                if (prefix.ToUpperInvariant().Contains("E"))
                    return;

                int decimalPos = prefix.IndexOf(".");

                string prefixFormat = "";

                // The units digit and all fraction digits become '0' so their zeros survive;
                // higher digits become '#' so a carry or borrow can add or drop them. "12.30"
                // gives "#0.00". With no point, the last digit gets '0', so "10" stepped down by
                // 10 gives "0".
                for (int i = 0; i < prefix.Length; i++)
                {
                    if (prefix[i] == '.')
                        prefixFormat += ".";
                    if (_numerics.IndexOf(prefix[i].ToString()) != -1)
                    {
                        if (i > decimalPos - 2 && decimalPos != -1
                                || decimalPos == -1 && i == prefix.Length - 1)
                            prefixFormat += "0";
                        else
                            prefixFormat += "#";

                    }
                }

                // Unit of the chosen digit: 10 to the minus count of prefix digits after the
                // point, or 1 without a point.
                double baseChangeValue = 1;

                if (decimalPos != -1)
                    baseChangeValue = Math.Pow(10, -(prefix.Length - decimalPos - 1));

                bool isParsed = Double.TryParse(prefix,
                        NumberStyles.Number, CultureInfo.InvariantCulture, out double thisDecimal);

                double oldValue = thisDecimal;

                if (isParsed)
                {
                    thisDecimal = thisDecimal + baseChangeValue * change;

                    if (thisDecimal != 0)
                    {
                        // Counts lost integer digits: "10.5" with the caret at 2 has prefix "10"
                        // and format "#0"; minus 1 gives 9, the shift is 1, the format becomes
                        // "0", and the text "9.5". A shift equal to either int extreme is treated
                        // as 0.
                        magnitudeShift = (int)(Math.Floor(Math.Log10(oldValue)) - Math.Floor(Math.Log10(thisDecimal)));
                        if (magnitudeShift == Int32.MinValue || magnitudeShift == Int32.MaxValue)
                            magnitudeShift = 0;

                        if (magnitudeShift > 0 && prefixFormat.Substring(1, 1) != ".")
                            prefixFormat = prefixFormat.Substring(magnitudeShift);
                    }
                    string newPrefix = thisDecimal.ToString(prefixFormat, CultureInfo.InvariantCulture);

                    string newText = newPrefix + text.Substring(digitIndex + 1);
                
                    SetCurrentValue(TextBox.TextProperty, newText);
                }
            }
            // The caret keeps its distance from the end of the text: "10.5" with the caret at 2
            // becomes "9.5" with the caret at 1, never below 0.
            CaretIndex = oldCaretIndex;

            int newCaretIndex = oldCaretIndex + Text.Length - text.Length;
            if (newCaretIndex > 0)
            {
                CaretIndex = newCaretIndex;
            }
            else
            {
                CaretIndex = 0;
            }

            // Stored so later TextChanged events from validation leave the caret here.
            _incDecCaretPos = CaretIndex;

            DateTime now = DateTime.Now;
            double milliSecondsLastToNow = (now - _upDownLastTime).TotalMilliseconds;

            // Inside the buffer the text is checked without pushing, and the first such step
            // schedules one update for the rest of the buffer when the binding allows. With a 500
            // ms buffer and steps at 0, 100 and 300 ms, the push happens once at 500 ms.
            // _upDownWaiting is set even when nothing is scheduled, so no update is scheduled
            // until a step outside the buffer takes the immediate path.
            if (milliSecondsLastToNow < UpDownTimeBuffer)
            {
                if (ValidateValue(Text, false))
                {
                    if (!_upDownWaiting)
                    {
                        _upDownWaiting = true;
                        if(ShouldSetNewValueForBinding(false))
                            SignalNewValueAsync((int)(UpDownTimeBuffer - milliSecondsLastToNow));

                    }
                }
            }
            else
            {
                _upDownLastTime = now;
                _upDownWaiting = false;
                ValidateValue(Text, ShouldSetNewValueForBinding(false));
            }
        }

        /// <summary>
        /// True when unbound, false while restoring through
        /// SetCurrentValueWithoutTextChangedHandling, false for an Explicit trigger, and false for
        /// a LostFocus trigger unless lostFocus is passed, as only Tab does.
        /// </summary>
        bool ShouldSetNewValueForBinding(bool lostFocus)
        {
            if (_isSettingValue)
                return false;

            BindingExpression bindingExpression = GetBindingExpression(TextProperty);
            if (bindingExpression == null)
            {
                return true;
            }

            var mode = bindingExpression.ParentBinding.UpdateSourceTrigger;
            if (mode == UpdateSourceTrigger.Explicit)
                return false;
            if (mode == UpdateSourceTrigger.LostFocus && !lostFocus)
                return false;

            return true;
        }

        /// <summary>
        /// Runs the delayed update only if no immediate step cleared _upDownWaiting meanwhile; it
        /// then resets the buffer start and validates and pushes the current text.
        /// </summary>
        async Task SignalNewValueAsync(int timeoutInMilliseconds)
        {
            await Task.Delay(timeoutInMilliseconds);
            if (_upDownWaiting)
            {
                _upDownWaiting = false;
                _upDownLastTime = DateTime.Now;
                ValidateValue("", true);
            }
        }
    }
}
