/*
 * Gives the screens' view models WPF-bindable change notices through PropertyChanged and
 * per-property validation errors through INotifyDataErrorInfo, plus static helpers that turn card
 * bytes into hex text and back. Errors live in one dictionary keyed by property name that stays
 * null while there are no errors: SetErrors creates it on demand, ClearErrors(string) drops it
 * when its last key goes, and ClearErrors() drops it whole. Each of these raises ErrorsChanged for
 * every affected name. The SetPropertyError and ClearPropertyErrors wrappers take the caller's
 * member name, so a property setter can call them with no argument. All change notices funnel
 * through the virtual OnPropertyChanged(PropertyChangedEventArgs), which in debug builds checks
 * the name against the real properties before raising the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MobileNfcReader.Gui.ViewModels
{
    /// <summary>
    /// Represents a view-aware object that can deal with value changes and validation.
    /// This class is the base class for all ViewModel classes in this application.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Gets a value representing the entity-level of validation.
        /// </summary>
        /// <value>A string value representing the entity-level of validation.</value>
        private static readonly string EntityLevel = string.Empty;

        #endregion

        #region Instance Fields

        /// <summary>
        /// Represents a collections of all active errors in this object, collated by property name.
        /// </summary>
        private Dictionary<string, HashSet<object>> Errors;

        #endregion

        #region Static Helper Methods

        /// <summary>
        /// Splits a given string into seperate strings of a desired <paramref name="length"/>.
        /// Produces a <see cref="IEnumerable{String}"/> object as result.
        /// </summary>
        /// <param name="value">The string to split.</param>
        /// <param name="length">The technically assumed length of each desired string partition.</param>
        /// <returns>The resulting <see cref="IEnumerable{String}"/>.</returns>
        /// <exception cref="ArgumentException">The string cannot be evenly divided into partitions of the specified length.</exception>
        private static IEnumerable<string> Partition(string value, int length)
        {
            // Because the method uses yield, this check and its exception only run when the caller
            // first iterates, not at the call itself. The only caller, TryParseString, always
            // passes 2 and an even-length string, so it never throws there.
            if (value.Length % length != 0)
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < value.Length; i += length)
            {
                // Steps forward by the partition length, so "0AFF" with length 2 yields "0A" and
                // then "FF". The modulo check above guarantees the last Substring never runs past
                // the end.
                yield return value.Substring(i, length);
            }
        }

        /// <summary>
        /// Converts a given collection of <see cref="byte"/> values into
        /// a human-readable string with whitespaces seperating byte values.
        /// </summary>
        /// <param name="value">The collection to be converted into a string.</param>
        /// <returns>The resulting human-readable string.</returns>
        public static string ToString(IEnumerable<byte> value)
        {
            // A null collection maps to null rather than to an empty string, while an empty
            // collection gives an empty string.
            if (value == null)
            {
                return null;
            }

            // X2 pads each byte to two uppercase hex digits under the invariant culture, so bytes
            // 0x0A and 0xFF become "0A FF"; n bytes give 3n-1 characters.
            return string.Join(" ", value.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Converts a given collection of <see cref="byte"/> values into
        /// a human-readable string without any whitespaces.
        /// </summary>
        /// <param name="value">The collection to be converted into a string.</param>
        /// <returns>The resulting human-readable string.</returns>
        public static string ToStringWithoutSpaces(IEnumerable<byte> value)
        {
            if (value == null)
            {
                return null;
            }

            // Uses the same two-digit uppercase format without separators, so 0x0A and 0xFF become
            // "0AFF". TryParseString reads either this form or the spaced form back into the same
            // bytes.
            return string.Join("", value.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Fills any missing leading zeros in a given string up to a specified length
        /// by taking into account any whitespaces in the string when calculating the
        /// missing zeros. I.e. whitespaces don't count as characters of the string and
        /// the missing zeros will be added all the same.
        /// </summary>
        /// <param name="value">The string to add zeros to.</param>
        /// <param name="desiredMinLen">
        /// The minimum desired length for the string.
        /// I.e. the number of leading zeros that
        /// should be available for any <paramref name="value"/>
        /// for it to be considered valid in any further
        /// context, but whitespaces don't count towards this
        /// length specification.
        /// </param>
        public static void FillLeadingZeros(ref string value, uint desiredMinLen)
        {
            // Whitespace is removed only for counting; the original spaced text is what gets
            // padded. A null value throws from Where here.
            string removedWsValue = new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());
            // Example: value "A B" with desiredMinLen 4 counts "AB" as 2 characters, so 2 zeros
            // are missing and value becomes "00A B". The added zeros are not spaced like the rest
            // of the text.
            int missingZeros = (int)desiredMinLen - removedWsValue.Length;

            // Text already at or over the minimum length is left as it is; nothing is ever cut.
            if (missingZeros > 0)
            {
                value = new string('0', missingZeros) + value;
            }
        }

        /// <summary>
        /// Tries to parse a given string into its byte-representation.
        /// If successful, provides the resulting byte-representation as <paramref name="parsedValue"/>.
        /// Depending on <paramref name="isStrict"/>, it attempts a shorted parse for uneven-length
        /// hexadecimal digits in the source string.
        /// </summary>
        /// <param name="value">The string to be parsed.</param>
        /// <param name="parsedValue">The value being parsed, in byte-representation, upon successful parsing.</param>
        /// <param name="isStrict">
        /// A value specifying whether or not parsing should be done strictly, i.e.
        /// it should fail on argument contstraint violations instead of attempting
        /// to correct them on its own.
        /// </param>
        /// <returns>True, if the parsing succeeded, otherwise false.</returns>
        public static bool TryParseString(string value, out IReadOnlyList<byte> parsedValue, bool isStrict)
        {
            // Null input fails without throwing and leaves parsedValue null, as every failure path
            // in this method does.
            if (value == null)
            {
                parsedValue = null;
                return false;
            }

            // All whitespace is dropped first, so the spaced output of ToString, such as "0A FF",
            // parses like "0AFF".
            value = new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray());

            // An odd digit count cannot map onto whole bytes. Strict mode rejects it; otherwise a
            // zero is appended at the end, not the front, so "ABC" becomes "ABC0" and parses to
            // 0xAB, 0xC0.
            if (value.Length % 2 != 0)
            {
                if (isStrict)
                {
                    parsedValue = null;
                    return false;
                }

                value += "0";
            }

            var byteList = new List<byte>();

            // Each two-character pair becomes one byte. The even length was ensured above, so
            // Partition cannot throw here.
            foreach (string digits in Partition(value, 2))
            {
                // HexNumber accepts only hex digits, in either case, so "0a" and "0A" both give
                // 10. A pair like "G1", or one containing a sign, fails the whole parse, and no
                // partial result is returned.
                if (!byte.TryParse
                (
                    digits,
                    NumberStyles.HexNumber,
                    NumberFormatInfo.InvariantInfo,
                    out byte parsedByte)
                )
                {
                    parsedValue = null;
                    return false;
                }

                byteList.Add(parsedByte);
            }

            // An empty or all-whitespace string reaches this point with no pairs and succeeds with
            // an empty array.
            parsedValue = byteList.ToArray();
            return true;
        }

        #endregion

        #region Instance Methods

        #region Errors Handling

        /// <summary>
        /// Clears all currently active errors of a given property.
        /// This will raise an <see cref="ErrorsChanged"/> event.
        /// Use <see cref="ClearErrors()"/> to clear active errors
        /// of all properties and/or the entity-level of validation.
        /// </summary>
        /// <param name="key">The name of the property to clear errors of.</param>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> must not be null.</exception>
        protected void ClearErrors(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The empty name is the entity level, meaning errors of the whole object; this
            // overload handles only named properties. The assertion runs only in debug builds.
            Debug.Assert(key != EntityLevel);

            // Nothing is raised when there is no dictionary or the key had no entry, so repeatedly
            // clearing an error-free property raises no events.
            if (Errors == null || !Errors.Remove(key))
            {
                return;
            }

            // Dropping the emptied dictionary restores the null state that HasErrors and GetErrors
            // treat as no errors. SetErrors then creates a new dictionary later.
            if (Errors.Count < 1)
            {
                Errors = null;
            }

            // Raised after the removal, so a handler calling GetErrors for this key already gets
            // null.
            OnErrorsChanged(key);
        }

        /// <summary>
        /// Clears all currently active errors of all properties
        /// and/or the entity-level of validation.
        /// This will raise an <see cref="ErrorsChanged"/> event for
        /// each property that is currently affected by erros and
        /// will reset the error list to null.
        /// </summary>
        protected void ClearErrors()
        {
            // An already error-free object raises no events.
            if (Errors == null)
            {
                return;
            }

            // Keys are copied to an array before the dictionary is dropped, because the loop below
            // still needs the names once Errors is null.
            string[] propertyNames = Errors.Keys.ToArray();

            // Cleared before any event fires, so every handler sees HasErrors false and GetErrors
            // returning null. One event is raised per property that had errors.
            Errors = null;

            foreach (string propertyName in propertyNames)
            {
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Sets the currently active errors of a given property to a specified set of errors.
        /// Existing errors are cleared before setting the new set of errors.
        /// Use <see cref="ClearErrors(string)"/> to only clear existing errors.
        /// This will raise an <see cref="ErrorsChanged"/> event.
        /// </summary>
        /// <param name="key">The name of the property to set errors of.</param>
        /// <param name="errors">The collection of errors to associate with the property.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="key"/> must not be null.</para>
        /// <para>-and/or-</para>
        /// <para><paramref name="errors"/> must not be null.</para>
        /// </exception>
        protected void SetErrors(string key, IEnumerable errors)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            Debug.Assert(key != EntityLevel);

            // The dictionary is created lazily on the first error, which keeps null as the
            // no-errors state.
            if (Errors == null)
            {
                Errors = new Dictionary<string, HashSet<object>>();
            }

            // Replaces rather than merges any earlier set for the key, and the HashSet drops
            // duplicate errors by their equality. An empty errors collection still stores a key,
            // which makes HasErrors true with no messages until the key is cleared.
            Errors[key] = new HashSet<object>(errors.Cast<object>());

            // Raised on every call, even when the new set equals the old one.
            OnErrorsChanged(key);
        }

        /// <summary>
        /// Clears all currently active errors of the property of a specified <paramref name="propertyName"/>.
        /// This will raise an <see cref="ErrorsChanged"/> event.
        /// Use <see cref="ClearErrors()"/> to clear active errors
        /// of all properties and/or the entity-level of validation.
        /// </summary>
        /// <param name="propertyName">The name of the property to clear errors of.</param>
        /// <exception cref="ArgumentException"><paramref name="propertyName"/> must not be null or <see cref="string.Empty"/>.</exception>
        protected void ClearPropertyErrors([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the name when called from a property setter, so
            // ClearPropertyErrors() inside a property's setter clears that property. The empty
            // entity-level name is rejected here before ClearErrors could assert on it.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name must not be null or string.Empty.", nameof(propertyName));
            }

            ClearErrors(propertyName);
        }

        /// <summary>
        /// Sets the currently active error of the property of a specified <paramref name="propertyName"/> to a specified <paramref name="error">value</paramref>.
        /// Existing errors are cleared before setting the new error.
        /// Use <see cref="ClearPropertyErrors(string)"/> to only clear existing errors.
        /// This will raise an <see cref="ErrorsChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property to set errors of.</param>
        /// <param name="error">The error value to associate with the property.</param>
        /// <exception cref="ArgumentException"><paramref name="propertyName"/> must not be null or <see cref="string.Empty"/>.</exception>
        protected void SetPropertyError(object error, [CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name must not be null or string.Empty.", nameof(propertyName));
            }

            // The single error is wrapped in a one-element array and replaces all earlier errors
            // of the property; a null error is stored as a null entry.
            SetErrors(propertyName, new[] { error });
        }

        #endregion

        #region Change Notification Events

        /// <summary>
        /// Provides support for change notification event handling.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for all specified properties.
        /// </summary>
        /// <param name="propertyNames">The names of all properties that should have their change notification event raised.</param>
        /// <exception cref="ArgumentNullException"><paramref name="propertyNames"/> must not be null.</exception>
        protected void OnPropertiesChanged(params string[] propertyNames)
        {
            if (propertyNames == null)
            {
                throw new ArgumentNullException(nameof(propertyNames));
            }

            // Calling with no names means the whole object changed. An empty property name tells
            // WPF bindings to refresh every property, and it also skips the debug name check.
            if (propertyNames.Length == 0)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
                return;
            }

            // Each name gets its own event, in the given order, through the virtual path, so an
            // override sees each one.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                OnSpecifiedPropertyChanged(propertyNames[i]);
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with the provided arguments.
        /// Is virtual and can be overriden in derived classes.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data for the change notification event that raised this method.</param>
        /// <exception cref="ArgumentNullException"><paramref name="e"/> must not be null.</exception>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Null or empty names mean all properties and have no member to check, so only real
            // names go to the debug check.
            if (!string.IsNullOrEmpty(e.PropertyName))
            {
                ValidatePropertyName(e.PropertyName);
            }

            // With no subscribers, this does nothing.
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with the name of the caller as property name.
        /// </summary>
        /// <param name="propertyName">The name of the property that should have its change notification events raised.</param>
        /// <exception cref="ArgumentNullException"><paramref name="propertyName"/> must not be null.</exception>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies a name only when the argument is omitted. An explicit null
            // is refused here rather than being turned into an all-properties notice.
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with the provided <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property that should have its change notification events raised.</param>
        protected void OnSpecifiedPropertyChanged(string propertyName)
        {
            // Unlike the caller-name overload, this passes null through unchecked. It then skips
            // the debug check and reaches subscribers as an all-properties change.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if a provided <paramref name="propertyName"/> is valid for the current instance.
        /// This runs in debug-configuration only.
        /// </summary>
        /// <param name="propertyName">The name of the property to validate.</param>
        [Conditional("DEBUG")]
        private void ValidatePropertyName(string propertyName)
        {
            // The Conditional attribute removes every call to this method, arguments included,
            // from builds without DEBUG, so it has no effect on release behaviour.
            try
            {
                // GetProperty searches the public instance and static properties of the runtime
                // type, so names of properties declared in derived classes pass too.
                if (GetType().GetProperty(propertyName) != null)
                {
                    return;
                }
            }
            catch (AmbiguousMatchException)
            {
                // More than one property with that name, such as one hidden with new in a derived
                // class, still proves the name exists.
                return;
            }

            // An unknown name halts in the debugger only when one is attached. Otherwise the event
            // is still raised and nothing is reported.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #endregion

        #region Errors Notification Events

        /// <summary>
        /// Provides support for errors notification event handling.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises the <see cref="ErrorsChanged"/> event.
        /// Is virtual and can be overriden in derived classes.
        /// If this method raises the event with an empty property name (<see cref="string.Empty"/>),
        /// the binding engines will assume that this is a global change - i.e. it affectes
        /// all properties of an entity.
        /// </summary>
        /// <param name="e">The <see cref="DataErrorsChangedEventArgs"/> instance containing the event data for the change notification event that raised this method.</param>
        /// <exception cref="ArgumentNullException"><paramref name="e"/> must not be null.</exception>
        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // With no subscribers, raising is a no-op.
            ErrorsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ErrorsChanged"/> event with the name of the caller as property name.
        /// </summary>
        /// <param name="propertyName">The name of the property that should have its change notification events raised.</param>
        /// <exception cref="ArgumentNullException"><paramref name="propertyName"/> must not be null.</exception>
        protected virtual void OnErrorsChanged(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // All error-changing methods raise through here and then through the args overload, so
            // overriding either overload catches every error change.
            OnErrorsChanged(new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Provides support for error reporting to an underlying binding engine.
        /// </summary>
        public bool HasErrors => Errors != null && Errors.Count > 0;

        /// <summary>
        /// Retrieves a set of error(s) for a given <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property to provide error(s) for.</param>
        /// <returns>The set of error(s) that provided for the property.</returns>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            // Returns null rather than an empty sequence when there are no errors; the binding
            // engine treats null as no errors.
            if (Errors == null)
            {
                return null;
            }

            // A null name gets null here, and so does the empty entity-level name, which is never
            // stored.
            if (propertyName != null && Errors.ContainsKey(propertyName))
            {
                // The stored set is handed out directly, not copied, so changing it changes the
                // property's errors without raising ErrorsChanged.
                return Errors[propertyName];
            }

            return null;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="ViewModel"/> instance.
        /// </summary>
        public ViewModel()
        {
            // Starts in the no-errors state; the dictionary appears only once SetErrors runs.
            Errors = null;
        }

        #endregion
    }
}
