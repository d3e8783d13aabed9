using Caliburn.Micro;
using System;

namespace IECTerminal18.Models
{
    /// <summary>
    /// Ordering and equality both use an ordinal-insensitive culture comparison of Value; IsChecked
    /// plays no part.
    /// </summary>
    public class CheckValueItem : PropertyChangedBase, IComparable, IEquatable<CheckValueItem>
    {
        private bool _IsChecked;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                _IsChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        private string _Value;

        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CheckValueItem"/> class.
        /// </summary>
        public CheckValueItem()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckValueItem"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public CheckValueItem(string value)
        {
            this.Value = value;
        }

        #region IComparable Members
        /// <summary>
        /// Implement the interface method for sorting
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            CheckValueItem item = obj as CheckValueItem;
            if (item != null)
            {
                return string.Compare(this.Value, item.Value);
            }
            else
            {
                // Any object that is not a CheckValueItem, including null, sorts after this item.
                return -1;
            }
        }

        #endregion

        #region IEquatable<CheckValueItem> Members

        public bool Equals(CheckValueItem other)
        {
            if (other == null)
                return false;

            // Equality follows CompareTo, so culture-equal strings count as equal. GetHashCode is
            // not overridden, so hash sets do not use this equality.
            return this.CompareTo(other) == 0;
        }
        #endregion
    }
}
