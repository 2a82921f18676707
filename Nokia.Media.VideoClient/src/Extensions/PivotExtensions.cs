using System;
using System.Linq;
using Microsoft.Phone.Controls;

namespace Nokia.Media.VideoClient.Extensions
{
	public static class PivotExtensions
	{
		/// <summary>
		/// Places the new item after the existing item
		/// </summary>
		public static void PlaceItemAfter(this Pivot pivot, PivotItem newItem, PivotItem existingItem)
		{
			PositionPivotItem(pivot, newItem, existingItem, after: true);
		}

		/// <summary>
		/// Places the new item before the existing item
		/// </summary>
		public static void PlaceItemBefore(this Pivot pivot, PivotItem newItem, PivotItem existingItem)
		{
			PositionPivotItem(pivot, newItem, existingItem, after: false);
		}

		//Note: Pivot items are placed by inserting them in already existing items
		private static void PositionPivotItem(Pivot pivot, PivotItem newItem, PivotItem existingItem, bool after = false)
		{
			if (pivot == null || newItem == null || existingItem == null)
				throw new ArgumentNullException("Make sure \"pivot\", \"newItem\" and \"existingItem\" parameters are not null");

			// existingItem must be found by Name, or an Exception is thrown. The insert below
			// locates it by reference, and a negative index inserts nothing.
			bool exists = pivot.Items.Cast<PivotItem>().Any(pi => pi.Name == existingItem.Name);

			if (exists)
			{
				var existingIndex = pivot.Items.IndexOf(existingItem);
				if (existingIndex >= 0)
				{
					// Example: with the existing item at index 2, after inserts at 3. Before
					// inserts at 2, which pushes the existing item to 3.
					int newIndex = after ? existingIndex + 1 : existingIndex;
					pivot.Items.Insert(newIndex, newItem);	
				}				
			}
			else
			{
				var errorMessage = string.Format("Pivot control does not contain the pivot item with name {0}", existingItem.Name);
				throw new Exception(errorMessage);
			}
		}
	}
}
