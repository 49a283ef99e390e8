using System;
using System.Collections;


namespace Talsatia.Common
{
	/// <summary>
	/// Abstract class that Talsatia controls user to implement thier own version
	/// of a comparer. The comparer may override the virtual functions plus
	/// may have knowledge of the column so that it can determine the type
	/// of object in each standard control.
	/// </summary>
	public abstract class TalsatiaListViewSorter : IComparer
	{
		/// <summary>
		/// Override to Implement your own comparison logic
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>
		///  -1 - the first object is less than the second
		///  0 - the two objects are equal
		///  1 - the first object is greater than the second
		/// </returns>
		public abstract int Compare( Object x, Object y );

		/// <summary>
		/// The sort column index and direction are public so that TalsatiaListView can flip them on
		/// a header click.
		/// </summary>
		public int column = 0;
		public bool sortAscending = true;

		/// <summary>
		/// Base constructor
		/// </summary>
		protected TalsatiaListViewSorter()
		{
		}
	}
}
