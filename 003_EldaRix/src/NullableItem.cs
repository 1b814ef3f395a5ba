/*
 * Wraps a value of T with a flag that records whether a value was ever supplied, so an unset item
 * can be told apart from one holding default(T). The flag is set by the value constructor, the
 * Value setter or the implicit conversion from T, and nothing clears it again.
 */
using System;

namespace EldaRix
{
    /// <summary>
    ///  Nullable Item Class
    /// </summary>
    public class NullableItem<T>
    {
        private bool _hasValue;
        private T _value;

        #region constructors

        public NullableItem(T value)
        {
            _value = value;
            _hasValue = true;
        }

        public NullableItem()
        {
            // _value stays at default(T), which the parameterless GetValueOrDefault() returns
            // while the item is empty.
            _hasValue = false;
        }
        #endregion

        #region Properties
        [System.Xml.Serialization.XmlText()]
        public T Value
        {
            get
            {
                // Reading an empty item throws InvalidOperationException instead of returning
                // default(T).
                if (!HasValue)
                    throw new InvalidOperationException();

                return _value;
            }

            set
            {
                _value = value;
                _hasValue = true;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool HasValue
        {
            get
            {
                return _hasValue;
            }
        }
        #endregion

        public T GetValueOrDefault()
        {
            return _value;
        }
        public T GetValueOrDefault(T i_defaultValue)
        {
            if (!HasValue)
                return i_defaultValue;

            return _value;
        }

        #region Overridden conversions
        public static explicit operator T(NullableItem<T> i_value)
        {
            return i_value.Value;
        }
        /// <summary>
        /// Any T, null included, yields an item whose HasValue is true.
        /// </summary>
        public static implicit operator NullableItem<T>(T i_value)
        {
            return new NullableItem<T>(i_value);
        }
        #endregion
        #region Overridden standard members
        public override bool Equals(object i_other)
        {
            // An empty item equals only null; otherwise the wrapped value is compared directly
            // with i_other, so an item holding 5 equals a boxed 5.
            if (!HasValue)

                return (i_other == null);

            if (i_other == null)
                return false;

            return _value != null && _value.Equals(i_other);
        }
        public override int GetHashCode()
        {
            // Empty and null-valued items both hash to 0, matching ToString returning "" for both.
            if (!HasValue || _value == null)
                return 0;

            return _value.GetHashCode();
        }
        public override string ToString()
        {
            if (!HasValue || _value == null)
                return "";

            return _value.ToString();
        }
        #endregion
    }
}
