/*
 * Keeps an ordered, typed list of SequenceItem references on top of CollectionBase, with typed
 * indexer, add, insert, search and removal methods that forward to its IList. The copy
 * constructors and AddRange copy references, not items. GetEnumerator returns a nested enumerator
 * that wraps the list's own enumerator and casts each element back to SequenceItem.
 */
using System;
using System.Collections;

namespace Agilent.TMFramework.Sequencing
{
	[Serializable]
	public class SequenceItemCollection : CollectionBase
	{
        #region constructors

        public SequenceItemCollection()
        {
        }

        /// <summary>
        /// Copies references from the other collection in its order; the items themselves are
        /// shared, not cloned.
        /// </summary>
        public SequenceItemCollection(SequenceItemCollection value)
        {
            AddRange(value);
        }

        public SequenceItemCollection(SequenceItem[] value)
        {
            AddRange(value);
        }

        #endregion

        #region public methods and properties
        // Indexer
        public SequenceItem this[int index]
        {
            get
            {             
                // Going through List rather than InnerList runs CollectionBase's validation and
                // change hooks; an index out of range throws ArgumentOutOfRangeException.
                return (SequenceItem)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        // Add method 
        public int Add(SequenceItem value)
        {
            // Returns the index where the item was placed, which is the Count before the call.
            return (List.Add(value));
        }
        
        // AddRange method
        public void AddRange(SequenceItem[] value){
            // Adds items one by one in array order; a null array throws NullReferenceException at
            // value.Length.
            for (int i = 0; i < value.Length; i++)
                Add(value[i]);
        }
       
        public void AddRange(SequenceItemCollection value)
        {
            for (int i = 0; i < value.Count; i++)
                Add(value[i]);
        }

        /// <summary>
        /// Compares by object identity not by content.
        /// </summary>
        public bool Contains(SequenceItem value)
        {
            return (List.Contains(value));
        }
   
        public void CopyTo(SequenceItem[] array, int index){
            List.CopyTo(array, index);
        }
        
        /// <summary>
        /// Returns -1 when the item is not in the collection.
        /// </summary>
        public int IndexOf(SequenceItem value)
        {
            return (List.IndexOf(value));
        }
        
        public void Insert(int index, SequenceItem value) {
            List.Insert(index, value);
        }
        
        public SequenceItemEnumerator GetEnumerator() 
        {
            return (new SequenceItemEnumerator(this));
        }
        
        /// <summary>
        /// CollectionBase throws ArgumentException when the item is not in the collection.
        /// </summary>
        public void Remove(SequenceItem value) 
        {
            List.Remove(value);
        }

        #endregion

        #region Nested Specializations

        /// <summary>
        /// Gives foreach over a SequenceItemCollection a typed Current, since the collection's
        /// GetEnumerator returns this type. Changing the collection while enumerating makes the
        /// wrapped enumerator throw on the next MoveNext.
        /// </summary>
        public class SequenceItemEnumerator : IEnumerator
        { 
            private IEnumerator baseEnumerator;
            private IEnumerable temp;

            public SequenceItemEnumerator(SequenceItemCollection mappings)
            {
                this.temp = (IEnumerable)(mappings);
                // Takes the enumerator CollectionBase provides over its underlying list.
                this.baseEnumerator = temp.GetEnumerator();
            }  

            // Specialized method
            public SequenceItem Current { get { return (SequenceItem)baseEnumerator.Current; } }
            // Makes for in loops on this work
            object IEnumerator.Current { get { return baseEnumerator.Current; } }
       
            // wrapping all other base methods
            public bool MoveNext() 
            {
                return baseEnumerator.MoveNext();
            }

            bool IEnumerator.MoveNext() 
            {
                return baseEnumerator.MoveNext();
            }

            public void Reset() 
            {
                baseEnumerator.Reset();
            }

            void IEnumerator.Reset() 
            {
                baseEnumerator.Reset();
            }

        }
        
        #endregion  
	}
}
