/*
 * Groups measurable items into packs whose total size stays within a limit, and compares two lists
 * as unordered sets; ZipHelper uses the packing to spread files over several archives.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.CommonTools
{
	public class Algorithm
	{
		#region Pack Construct
		public interface IMeasurable : IComparable { long Size { get; } }


		/// <summary>
		/// Greedy first-fit: each pack takes, in order, every item that still fits in the remaining
		/// space. Items larger than sizeLimit each get a pack of their own.
		/// </summary>
		public static ArrayList constructPacks(ArrayList items, long sizeLimit)
		{
			// Sorting a shallow copy leaves the caller's list untouched; the IMeasurable types
			// here compare by descending size, so each pack starts from the largest remaining
			// item.
			ArrayList freeItems = items.Clone() as ArrayList;
			freeItems.Sort();

			ArrayList packsGroup = new ArrayList();
			while (freeItems.Count > 0)
			{
				ArrayList oneGroupItems = new ArrayList();
				_constructOnePack(oneGroupItems, freeItems, 0, sizeLimit);
				if (oneGroupItems.Count == 0)
				{
					oneGroupItems.Add(freeItems[0]);
					freeItems.RemoveAt(0);
				}
				packsGroup.Add(oneGroupItems);
			}

			return packsGroup;
		}


		private static void _constructOnePack(ArrayList addedItems, ArrayList freeItems, int index, long size)
		{
			int i = index;
			// Skips items bigger than the space left; with the list sorted largest first, the
			// first fit is the largest fitting item. Example: limit 100 and sizes 70, 50, 30, 20
			// give packs [70, 30] and [50, 20].
			while (i<freeItems.Count && (freeItems[i] as IMeasurable).Size>size) { i++; }
			if (i==freeItems.Count) return;

			size -= (freeItems[i] as IMeasurable).Size;
			addedItems.Add(freeItems[i] );
			freeItems.RemoveAt(i);
			if (size==0) return;

			_constructOnePack(addedItems, freeItems, i, size);
		}


		public static bool compareSets(ArrayList first, ArrayList second)
		{
			if (first.Count!=second.Count) return false;
			foreach (object item in first) { if (!second.Contains(item)) return false; }
			foreach (object item in second) { if (!first.Contains(item)) return false; }
			return true;
		}

		#endregion
	}
}
