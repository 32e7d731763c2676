using System;
using System.Collections.Generic;

namespace Fendenia.Components.Pancake
{
    /// <summary>
    /// Used to define the step and color to apply in a gradient effect
    /// </summary>
    public class GradientStop
    {
        float offset;

        /// <summary>
        /// Gets or sets a float value between 0.0 and 1.0 that determines the relative location of color on the gradient.
        /// </summary>
        public float Offset
        {
            get => offset;
            set
            {
                // Out-of-range values are clamped, not rejected: 1.5 stores 1 and -0.2 stores 0.
                // NaN fails both comparisons and is stored unchanged.
                if (value > 1)
                    value = 1;
                else if (value < 0)
                    value = 0;

                offset = value;
            }
        }

        /// <summary>
        /// Gets or sets the Color used to color the gradient.
        /// </summary>
        public Xamarin.Forms.Color Color { get; set; }
    }

    /// <summary>
    /// A collection of GradientStops instances ordered by the GradientStop.Offset property
    /// </summary>
    public class GradientStopCollection : IList<GradientStop>
    {
        /// <summary>
        /// Stops keep the order they were added or inserted in. Nothing here sorts them by Offset.
        /// </summary>
        private readonly IList<GradientStop> _internalList;

        /// <summary>
        /// Gets the number of elements contained in the GradientStopsCollection
        /// </summary>
        public int Count => _internalList.Count;

        /// <summary>
        /// Gets a value that indicates if the GradientStopsCollection is read-only
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Gets the GradientStop at the specified index.
        /// </summary>
        public GradientStop this[int index]
        {
            get { return _internalList[index]; }
            set { _internalList[index] = value; }
        }

        /// <summary>
        /// Initialize an instance of GradientStopsCollection
        /// </summary>
        public GradientStopCollection() => _internalList = new List<GradientStop>();

        /// <summary>
        /// Determine the index of the specified GradientStop object.
        /// </summary>
        public int IndexOf(GradientStop item) => _internalList.IndexOf(item);

        /// <summary>
        /// Inserts the specified GradientStop object at the specified index.
        /// </summary>
        public void Insert(int index, GradientStop item)
        {
            // Null stops are rejected with ArgumentNullException.
            if (item == null) throw new ArgumentNullException(nameof(item));
            _internalList.Insert(index, item);
        }

        /// <summary>
        /// Removes the GradientStop at the specified index
        /// </summary>
        public void RemoveAt(int index) => _internalList.RemoveAt(index);

        /// <summary>
        /// Adds a GradientStops to the GradientStopsCollection.
        /// </summary>
        public void Add(GradientStop item)
        {
            // Null stops are rejected. The same instance may be added more than once.
            if (item == null) throw new ArgumentNullException(nameof(item));
            _internalList.Add(item);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear() => _internalList.Clear();

        /// <summary>
        /// Determine if the specified GradientStops exists in the collection
        /// </summary>
        public bool Contains(GradientStop item) => _internalList.Contains(item);

        /// <summary>
        /// Copies the collection fto a target array, starting at the specified index
        /// </summary>
        public void CopyTo(GradientStop[] array, int arrayIndex) => _internalList.CopyTo(array, arrayIndex);

        /// <summary>
        /// Removes the specified GradientStops from the collection
        /// </summary>
        public bool Remove(GradientStop item) 
        {
            // GradientStop does not override Equals, so matching is by reference. Only the first
            // occurrence is removed.
            if (item != null)
                return _internalList.Remove(item);

            // A null argument throws instead of returning false.
            throw new ArgumentNullException(nameof(item));
        }

        /// <summary>
        /// Enumerates the items in the collection.
        /// </summary>
        public IEnumerator<GradientStop> GetEnumerator() => _internalList.GetEnumerator();

        /// <summary>
        /// Enumerates the items in the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ((System.Collections.IEnumerable)_internalList).GetEnumerator();
    }
}
