/*
 * Wraps an existing LINQ grouping in a public type that forwards Key and enumeration to it and
 * treats two wrappers as equal when their keys are equal.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlviRo.MainApp.ViewModel
{
    public class PublicGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        readonly IGrouping<TKey, TElement> _internalGrouping;

        public PublicGrouping(IGrouping<TKey, TElement> internalGrouping)
        {
            _internalGrouping = internalGrouping;
        }

        /// <summary>
        /// Elements are not compared, so groupings with equal keys but different contents are
        /// equal; a null Key throws here.
        /// </summary>
        public override bool Equals(object obj)
        {
            var grouping = obj as PublicGrouping<TKey, TElement>;
            return grouping != null && Key.Equals(grouping.Key);
        }

        /// <summary>
        /// Hashes the key alone so that it agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public TKey Key
        {
            get
            {
                return _internalGrouping.Key;
            }
        }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _internalGrouping.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _internalGrouping.GetEnumerator();
        }
    }
}
