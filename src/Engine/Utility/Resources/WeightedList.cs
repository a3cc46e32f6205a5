using System;
using System.Collections.Generic;

namespace PolicingRedefined.Engine.Utility.Resources
{
    /// <summary>
    /// An item of a <see cref="WeightedList{T}"/> together with its weight.
    /// </summary>
    internal sealed class WeightedListItem<T>
    {
        internal readonly T Item;
        internal readonly int Weight;

        internal WeightedListItem(T item, int weight)
        {
            Item = item;
            Weight = weight;
        }
    }

    /// <summary>
    /// A list that picks its items at random, each with a chance proportional to its weight.
    /// </summary>
    internal sealed class WeightedList<T>
    {
        /// <summary>
        /// Invariant: _totalWeight equals the sum of the item weights. Add, Remove and Clear each
        /// keep it in step. Every weight is at least 1, so the total is 0 only when the list is
        /// empty.
        /// </summary>
        private readonly List<WeightedListItem<T>> _items = new();
        private readonly Random _random;
        private int _totalWeight;

        /// <summary>
        /// How an item with a weight below one is handled when added.
        /// </summary>
        internal WeightErrorHandlingType BadWeightErrorHandling { get; set; } = WeightErrorHandlingType.SetWeightToOne;

        internal int Count => _items.Count;

        internal WeightedList()
        {
        }

        internal WeightedList(List<WeightedListItem<T>> items, Random random = null)
            : this((IEnumerable<WeightedListItem<T>>)items, random)
        {
        }

        internal WeightedList(IEnumerable<WeightedListItem<T>> items, Random random = null)
        {
            // A null random falls back to Helper.Rndm at pick time.
            _random = random;
            if (items == null)
            {
                return;
            }

            foreach (WeightedListItem<T> item in items)
            {
                // Goes through Add, so weights are checked. The handling at this point is always
                // the default SetWeightToOne, because an object initializer runs only after the
                // constructor body.
                Add(item.Item, item.Weight);
            }
        }

        internal void Add(T item, int weight)
        {
            // Zero and negative weights either throw or are raised to 1, depending on
            // BadWeightErrorHandling.
            if (weight <= 0)
            {
                if (BadWeightErrorHandling == WeightErrorHandlingType.ThrowExceptionOnAdd)
                {
                    throw new ArgumentOutOfRangeException(nameof(weight), weight, "Weight must be above zero.");
                }

                weight = 1;
            }

            _items.Add(new WeightedListItem<T>(item, weight));
            _totalWeight += weight;
        }

        /// <summary>
        /// Removes the first entry of the given item.
        /// </summary>
        internal bool Remove(T item)
        {
            int index = _items.FindIndex(i => EqualityComparer<T>.Default.Equals(i.Item, item));
            if (index == -1)
            {
                return false;
            }

            _totalWeight -= _items[index].Weight;
            _items.RemoveAt(index);
            return true;
        }

        internal void Clear()
        {
            _items.Clear();
            _totalWeight = 0;
        }

        /// <summary>
        /// Picks a random item by weight; <c>default</c> if the list is empty.
        /// </summary>
        internal T Next()
        {
            if (_items.Count == 0)
            {
                return default;
            }

            // Example: weights 2, 3 and 5 give a total of 10, so roll is 0–9. Rolls 0–1 pick the
            // first item, 2–4 the second and 5–9 the third.
            int roll = (_random ?? Helper.Rndm).Next(_totalWeight);
            foreach (WeightedListItem<T> item in _items)
            {
                roll -= item.Weight;
                if (roll < 0)
                {
                    return item.Item;
                }
            }

            return _items[_items.Count - 1].Item;
        }

        /// <summary>
        /// Copies the list, so that items can be removed from the copy only.
        /// </summary>
        internal WeightedList<T> Clone()
        {
            // The lists are separate, but the copy shares the same immutable item objects and the
            // same Random.
            return new WeightedList<T>((IEnumerable<WeightedListItem<T>>)_items, _random)
            {
                BadWeightErrorHandling = BadWeightErrorHandling
            };
        }
    }
}
