/*
 * Adds up puzzle and star totals from a list of level packs, first per pack category and then
 * overall. ComputeFromPackList calls the private constructor, which gives each category one
 * CategoryInfo and adds each pack's level count and stars to it. It then sums the categories into
 * the readonly totals, and the free-only totals leave out packs marked Additional.
 */
using System.Collections.Generic;
using GarleVia.Libraries.Flow3D;
using GarleVia.Utils.Extensions;
using UnityEngine;

public sealed class LevelPacksMetadata
{
	private readonly Dictionary<PackCategory, CategoryInfo> _categories = new Dictionary<PackCategory, CategoryInfo>();
	
	public readonly int TotalPuzzleCount;
	public readonly int TotalStars;

	public readonly int TotalPuzzleCount_FreeOnly;
	public readonly int TotalStarsFreeOnly;

	private LevelPacksMetadata(IEnumerable<LevelPacks.Entry> packs)
	{
		foreach (var pack in packs)
		{
			var info = _categories.GetOrDefault(pack.Category);
			// A category only gets an entry once a pack of that category appears.
			if (info == null)
			{
				info = new CategoryInfo(pack.Category);
				_categories.Add(pack.Category, info);
			}
			
			info.TotalPuzzleCount += pack.LevelCount;
			// Three stars per puzzle; a 150-level pack adds 450.
			info.TotalStars += pack.LevelCount*App.StarsPerLevel;
			// Additional packs count toward the overall totals but not the free-only ones.
			if (!pack.Additional)
			{
				// Two 150-level packs in one category, one of them Additional, give
				// TotalPuzzleCount 300 but TotalPuzzleCount_FreeOnly 150.
				info.TotalPuzzleCount_FreeOnly += pack.LevelCount;
				info.TotalStars_FreeOnly += pack.LevelCount*App.StarsPerLevel;
			}
		}

		// Combine all
		foreach (var cat in _categories.Values)
		{
			// The overall totals are set once here, so later changes to a CategoryInfo returned by
			// GetCategory don't update them.
			TotalPuzzleCount += cat.TotalPuzzleCount;
			TotalPuzzleCount_FreeOnly += cat.TotalPuzzleCount_FreeOnly;

			TotalStars += cat.TotalStars;
			TotalStarsFreeOnly += cat.TotalStars_FreeOnly;
		}
	}

	public CategoryInfo GetCategory(PackCategory category)
	{
		// Throws when no pack of that category was in the list given to ComputeFromPackList.
		return _categories[category];
	}
	
	public static LevelPacksMetadata ComputeFromPackList(IEnumerable<LevelPacks.Entry> packs)
	{
		return new LevelPacksMetadata(packs);
	}

	public sealed class CategoryInfo
	{
		public readonly PackCategory Category;

		public int TotalPuzzleCount;
		public int TotalPuzzleCount_FreeOnly;

		public int TotalStars;
		public int TotalStars_FreeOnly;

		public CategoryInfo(PackCategory category)
		{
			this.Category = category;
		}
	}
}
