/*
 * Exposes the keys of a caller-supplied IDictionary as a set, reading the live dictionary for
 * Contains, Count, CopyTo and enumeration. MooImmutableKeySet rejects Add and Remove through
 * IMooSet, while MooKeySet re-implements that interface to write through, storing each key with a
 * null value.
 */
using System;
using System.Collections;

namespace ZalneLix.QueryManager.Tools.MooTools {
	public interface IMooSet: ICollection {
		void Add(object item);
		void Remove(object item);
		bool Contains(object item);
		bool IsEmpty();
	}
	//-----------------------------------------------
	public class MooImmutableKeySet: IMooSet {
		/// <summary>
		/// Shared with MooKeySet so its Add and Remove change this same dictionary.
		/// </summary>
		protected readonly IDictionary dict;
		//-----------------------------------
		public MooImmutableKeySet(IDictionary dict)  {
			this.dict = dict;
		}
		//-----------------------------------
		void IMooSet.Add(object item) {
			throw new Exception("Immutable!");
		}
		void IMooSet.Remove(object item) {
			throw new Exception("Immutable!");
		}
		bool IMooSet.Contains(object item) {
			return dict.Contains(item);
		}
		//-----------------------------------
		void ICollection.CopyTo(System.Array array, int index) {
			dict.Keys.CopyTo(array, index);
		}
		bool ICollection.IsSynchronized { get { return dict.IsSynchronized; } }
		int ICollection.Count { get { return dict.Count; } }
		object ICollection.SyncRoot { get { return dict.SyncRoot; } }
		//-----------------------------------
		IEnumerator IEnumerable.GetEnumerator() {
			return dict.Keys.GetEnumerator();
		}
		//-----------------------------------
		public bool IsEmpty() {
			return dict.Count == 0;
		}
	}
	//-----------------------------------------------
	public class MooKeySet: MooImmutableKeySet, IMooSet {
		public MooKeySet(IDictionary dict) : base(dict) {
		}
		//-----------------------------------
		void IMooSet.Add(object item) {
			// IDictionary.Add rejects a key that is already present, so adding a duplicate throws
			// instead of being ignored.
			dict.Add(item, null);
		}
		void IMooSet.Remove(object item) {
			dict.Remove(item);
		}
	}
}
